/*
 * Implements project activation and deactivation by opening a separate site session for each call.
 * Each method creates a new SiteSession and connects with the helper's stored URL, user and
 * password. It then runs one command and disconnects in a finally block, so the session closes
 * even when the command throws.
 */
using srv = Telsatra.AgiliProve.ALM.Data.Utilities;

namespace Telsatra.AgiliProve.ALM.Data
{
   using Data;
   using Enums;
   using Model;
   using Interfaces.SApiHelper;
   using Support;
   using Utilities;
   using Ums.Data;
   using Project = Mercury.TD.Client.Ota.QC9.Project;

   public partial class SOtaHelper : SAPIHelperBase
   {
      #region AdminTasks

      /// <summary>
      /// Activates the project as shown in SA
      /// </summary>
      /// <param name="domain">Domain</param>
      /// <param name="project">Project</param>
      public void ActivateProject(string domain, string project)
      {
         var siteAdmin = new SiteAdmin.SiteSession();
         // A failed Connect throws before the try block, so Disconnect is not called for a session
         // that never connected.
         siteAdmin.Connect(_sapiUrl, _sapiUid, _sapiPwd);
         try
         {
            siteAdmin.ActivateProject(domain, project);
         }
         finally
         {
            siteAdmin.Disconnect();
         }
      }

      /// <summary>
      /// Deactivates the project as shown in SA
      /// </summary>
      /// <param name="domain">Domain</param>
      /// <param name="project">Project</param>
      public void DeactivateProject(string domain, string project)
      {
         var siteAdmin = new SiteAdmin.SiteSession();
         siteAdmin.Connect(_sapiUrl, _sapiUid, _sapiPwd);
         try
         {
            siteAdmin.DeactivateProject(domain, project);
         }
         finally
         {
            siteAdmin.Disconnect();
         }
      }

      #endregion
   }
}
