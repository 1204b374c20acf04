/*
 * Builds the data-access service factory named by two appSettings entries, an assembly and a
 * class, creating it through reflection on each call and optionally setting an audit user on the
 * new instance.
 */
using System;
using System.Configuration;
using Telsatra.AgiliProve.Core.API.Exceptions;

namespace Telsatra.AgiliProve.Core.API.Interfaces.DAL.Services
{
    /// <summary>
    /// Factory to create instance of IAgiliProveDALServiceFactory given the App.Config implementation details
    /// </summary>
    public class AgiliProveDALServiceFactoryCreator
    {
        public static IAgiliProveDALServiceFactory CreateFactory()
        {
            return GetFactory();
        }

        public static IAgiliProveDALServiceFactory CreateFactory(string auditUserId)
        {
            // Every call creates a new factory, so the audit user set here applies to this
            // instance only.
            IAgiliProveDALServiceFactory factory = GetFactory();
            factory.AuditUserId = auditUserId;
            return factory;
        }

        private static IAgiliProveDALServiceFactory GetFactory()
        {
            try
            {
                string assembly = ConfigurationManager.AppSettings["AgiliProve.AgiliProveDALServiceFactory.Assembly"];

                string classType = ConfigurationManager.AppSettings["AgiliProve.AgiliProveDALServiceFactory.Class"];

                // CreateInstance with assembly and type names returns a handle; Unwrap gives the
                // object, and the cast fails if it does not implement the factory interface.
                IAgiliProveDALServiceFactory aProveFactory =
                             (IAgiliProveDALServiceFactory)Activator.CreateInstance(assembly, classType).Unwrap();

                return aProveFactory;
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing setting, an assembly that cannot load or a failed
                // cast, is rethrown as DatabaseGeneralException with the original as inner
                // exception.
                throw new DatabaseGeneralException(ex.Message, ex);
            }
        }

    }
}
