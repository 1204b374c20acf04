using System;

using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmComponentData : IAlmComponentData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Impostazione iniziale per visualizzare un componente, uno step o un parametro
        /// </summary>
        /// <param name="componentId">Id del componente </param>
        /// <param name="componentStepId">Id dello step di un componente </param>
        /// <param name="componentParamId">Id del parametro di uno step di un componente </param>
        /// <param name="doRefresh">Esecuzione del refresh dei dati (se si presume che siano cambiati) </param>
        public void AlmComponentSetup(string componentId, string componentStepId, string componentParamId, bool doRefresh = false)
        {
            _logger.Trace($"AlmComponentSetup::componentId({componentId.LogParam()})  componentStepId({componentStepId.LogParam()})  componentParamId({componentParamId.LogParam()})  doRefresh({doRefresh.LogParam()})");

            // Eliminazione valori precedenti

            otaComponentFolder = null;
            // Folder state is cleared on every call, whatever IDs are given. Callers must set it
            // up again after each setup.
            isNewComponentFolder = false;


            // Gestione del componente
            // -----------------------

            if (string.IsNullOrEmpty(componentId))
            {
                // Componente nuovo
                isNewComponent = true;
                // A new component cannot have existing children, so the step and parameter are
                // dropped with it.
                otaComponent = null;
                otaComponentStep = null;
                otaComponentParam = null;
            }
            else
            {
                // Componente non nuovo
                isNewComponent = false;

                // Controllo se il componente non corrisponde a quello richiesto
                if (otaComponent == null || !otaComponent.ID.ToString().Equals(componentId))
                {
                    // A component is fetched only when none is cached or the cached ID differs, so
                    // repeat calls with the same ID keep the same object. Only doRefresh reloads
                    // its data.
                    otaComponent = ((Mercury.TD.Client.Ota.QC9.ComponentFactory)_almHelper.otaTDConn.ComponentFactory)[componentId];
                    // The cached step and parameter belong to the previous component, so they must
                    // be cleared here. Otherwise a matching step ID could reuse an object from
                    // another component.
                    otaComponentStep = null;
                    otaComponentParam = null;
                }

                // Esecuzione di un refresh dei dati
                if (doRefresh) otaComponent.Refresh();


                // Gestione dello step
                // -------------------


                // Controllo se il componente e' valido

                if (otaComponent != null)
                {
                    // Step and parameter are resolved independently. An empty step ID still lets
                    // an existing parameter be loaded.
                    if (string.IsNullOrEmpty(componentStepId))
                    {
                        // Step nuovo
                        otaComponentStep = null;
                        isNewComponentStep = true;
                    }
                    else
                    {
                        // Step non nuovo
                        isNewComponentStep = false;

                        // Controllo se lo step non corrisponde a quello richiesto
                        if (otaComponentStep == null || !otaComponentStep.ID.ToString().Equals(componentStepId))
                        {
                            // The lookup is by the string ID on the current component's step
                            // factory. It is skipped when the cached step already has that ID.
                            otaComponentStep = otaComponent.ComponentStepFactory[componentStepId];
                        }
                    }


                    // Gestione del parametro
                    // ----------------------

                    if (string.IsNullOrEmpty(componentParamId))
                    {
                        // Parametro nuovo
                        otaComponentParam = null;
                        isNewComponentParam = true;
                    }
                    else
                    {
                        // Parametro non nuovo
                        isNewComponentParam = false;

                        // Controllo se il parametro non corrisponde a quello richiesto
                        if (otaComponentParam == null || !otaComponentParam.ID.ToString().Equals(componentParamId))
                        {
                            // The parameter comes from the current component's parameter factory,
                            // so it always follows the component resolved above.
                            otaComponentParam = ((Mercury.TD.Client.Ota.QC9.ComponentParamFactory)otaComponent.ComponentParamFactory)[componentParamId];
                        }
                    }

                }

            }
        }
    }

}
