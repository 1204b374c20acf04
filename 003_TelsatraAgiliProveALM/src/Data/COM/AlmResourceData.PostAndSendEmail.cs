/*
 * Resource operations for ALM over the OTA COM connection held by _almHelper: it reads field
 * values from one stored version of a resource, builds the resource schema, lists the ruleset
 * actions whose rules pass, moves, posts and refreshes resources or folders, and sends email about
 * the current resource. Most members work on the shared otaResource and otaResourceFolder fields,
 * so those must be set up before use. GetUIActions runs AlmSetup or AlmResourceFolderSetup first
 * and only then reads resourceRulesetEntity. SendEmail either queues one message through the
 * ruleset context or mails the recipients directly in batches of at most maxCount.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.Analyzer.Log;

using Mercury.TD.Client.Ota.QC9;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
  public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable {

    #region Properties
    public string Id {
      // Gives an empty string while isNewResource is set, otherwise otaResource.ID as text.
      get { return ( this.isNewResource ) ? "" : otaResource.ID.ToString(); }
    }

    public string Name {
      get { return otaResource.Name; }
    }

    #endregion

    #region IAlmResourceData Members

    #region Methods
    #region Support Methods
    /// <summary>
    /// Finds the version whose VersionNumber equals version and returns one entry per requested
    /// field, with an empty string for null values. If no version matches, the dictionary comes
    /// back empty. A duplicate name in fieldNames makes Dictionary.Add throw.
    /// </summary>
    public Dictionary<string, string> GetResourceFieldsForVersion(int resourceId, int version, List<string> fieldNames) {
      _logger.Trace("GetResourceFieldsForVersion::resourceId(" + resourceId.LogParam() + ")  version(" + version.LogParam() + ")  fieldNames(" + fieldNames.LogParam() + ")");

      QCResourceFactory rf = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
      QCResource r = (QCResource)rf[resourceId];

      if(r == null) {
        ArgumentException ae = new ArgumentException(string.Format("Unable to find resource ID <{0}>", resourceId),"resourceId");
        _logger.Error(ae.Message, ae);
        throw ae;
      }
      IVersionedEntity ve = (IVersionedEntity)r;
      if (ve == null) {
        ArgumentException ae = new ArgumentException(string.Format("Unable to get VersionedEntity for resource ID <{0}>", resourceId), "resourceId");
        _logger.Error(ae.Message, ae);
        throw ae;
      }

      Dictionary<string, string> retData = new Dictionary<string, string>();
      VersionControl vc = (VersionControl)ve.VC;
      List l = vc.Versions();
      // The loop returns as soon as the matching version is found, so later versions are not read.
      foreach (IVersionedEntity ur in l) {
        if(ur.VersionNumber == version) {
          QCResource cr = (QCResource)ur;
          foreach(string fieldName in fieldNames) {
            dynamic data = cr[fieldName];
            if (data != null) {
              retData.Add(fieldName, _almHelper.GetFieldStringRepresentation(data));
            } else {
              retData.Add(fieldName, "");
            }
          }
          return retData;
        }
      }
      return retData;
    }
        #endregion
        #region Data Methods

        /// <summary>
        /// Throws InvalidOperationException when there is no connection or it is not connected.
        /// Otherwise it returns a list holding the single "Resource" schema.
        /// </summary>
        public List<List<IALMSchemaField>> GetResourceSchemas() {
            _logger.Trace("GetResourceSchemas::");
            if (_almHelper.otaTDConn == null) throw (new InvalidOperationException("No TDConnection for Service"));
            if (_almHelper.otaTDConn.Connected == false) throw (new InvalidOperationException("Not connected to a project"));

            List<List<IALMSchemaField>> retData = new List<List<IALMSchemaField>>();
            retData.Add(GetSchema("Resource"));

            return retData;
        }


        /// <summary>
        /// A null almId becomes an empty string through Nullable ToString before it reaches the
        /// setup call. Any entity type other than "Resource" or "ResourceFolder" throws before any
        /// action is read.
        /// </summary>
        public List<IUIAction> GetUIActions(string entityType, long? almId) {
            _logger.Trace("GetUIActions::entityType(" + entityType.LogParam() + ")  almId(" + almId.LogParam() + ")");

            switch (entityType) {
                case "Resource":
                    this.AlmSetup(almId.ToString(), true);
                    break;
                case "ResourceFolder":
                    this.AlmResourceFolderSetup(almId.ToString(), true);
                    break;
                default:
                    ArgumentException ae = new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
                    throw (ae);
            }

            List<IUIAction> retData = new List<IUIAction>();

                // An action is offered only when CheckRules(false) returns true, and only its name
                // and display text are passed on.
                foreach(IAction ra in this.resourceRulesetEntity.ActionList) {
                  if (ra.ExecutableSupport.CheckRules(false)) {
                    retData.Add(new UIAction() { Name = ra.Name, DisplayText = ra.DisplayText });
                  }
                }
            return retData;
        }

        #endregion

        #region ALM Support Methods

        public bool IsEntitySelected() {
            _logger.Trace("IsEntitySelected::");
            return this.IsEntitySelected("Resource");
        }

        /// <summary>
        /// Checks which OTA object is loaded rather than asking the server. An unknown type throws.
        /// </summary>
        public bool IsEntitySelected(string subEntityType) {
            _logger.Trace("IsEntitySelected::subEntityType(" + subEntityType.LogParam() + ")");
            switch (subEntityType) {
                case "Resource":
                    return(this.otaResource != null);
                case "ResourceFolder":
                    return(this.otaResourceFolder != null);
                default:
                    ArgumentException ae = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                    throw (ae);
            }
        }


        public bool IsFolder() {
            _logger.Trace("IsFolder::");
            // A folder that is still being created counts as a folder even though
            // otaResourceFolder is not yet set.
            return((this.otaResourceFolder != null) || (this.isNewResourceFolder));
        }

        public void MoveToFolder(string resourceId, string folderId) {
            _logger.Trace("MoveToFolder::resourceId(" + resourceId.LogParam() + ")  folderId(" + folderId.LogParam() + ")");
            QCResourceFactory rf = (QCResourceFactory)_almHelper.otaTDConn.QCResourceFactory;
            QCResourceFolderFactory rff = (QCResourceFolderFactory)_almHelper.otaTDConn.QCResourceFolderFactory;

            QCResource rr = (QCResource)rf[resourceId];
            // folderId must be an integer string, or int.Parse throws before anything is posted.
            rr.ParentId = int.Parse(folderId);
            rr.Post();
        }

        public void Post(string subEntityType = null, bool keepLocked = false) {
            _logger.Trace("Post::subEntityType(" + subEntityType.LogParam() + ")  keepLocked(" + keepLocked.LogParam() + ")");
            // A null subEntityType is handled the same as "Resource". When keepLocked is true,
            // LockObject is called after the post.
            switch (subEntityType) {
                case null:
                case "Resource":
                    this.otaResource.Post();
                    if (keepLocked) otaResource.LockObject();
                    break;
                case "ResourceFolder":
                    this.otaResourceFolder.Post();
                    if (keepLocked) otaResourceFolder.LockObject();
                    break;
                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmResourceData");
            }
        }

        public void Refresh() {
            _logger.Trace("Refresh::");
            // Only the resource is refreshed, and nothing happens when none is loaded.
            if (otaResource != null) otaResource.Refresh();
        }
        #endregion

    #region ALM Actions
    public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount) {
      _logger.Trace("SendEmail::subject(" + subject.LogParam() + ")  comment(" + comment.LogParam() + ")  toUsers(" + toUsers.LogParam() + ")  ccUsers(" + ccUsers.LogParam() + ")  groups(" + groups.LogParam() + ")  addAttachments(" + addAttachments.LogParam() + ")  queue(" + queue.LogParam() + ")  maxCount(" + maxCount.LogParam() + ")");
      // When queuing, every recipient goes into one comma-joined string and maxCount and
      // addAttachments are not used. For direct mail the names are joined with semicolons per
      // batch.
      List<string> toUsersList = _almHelper.GetUserListForEmail(toUsers, groups, queue);
      string toUsersAll = string.Join(",", toUsersList);
      int totalUsers = toUsersList.Count;
      int currentUsers = 0;
      StringBuilder sb = new StringBuilder();
      string sep = string.Empty;
      if (queue) {
        ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(toUsersAll, ccUsers, subject, comment, EntityType, Id, Name);
      } else {
        foreach(string user in toUsersList) {
          sb.Append(sep + user);
          sep = ";";
          currentUsers++;
          // A batch goes out when it reaches maxCount or covers the remaining users. With 5 users
          // and maxCount 2, the batches are 2, 2 and 1, and totalUsers drops 5 to 3 to 1 so the
          // last single user meets the equality. A maxCount of 0 or less sends each user alone. An
          // empty list sends nothing.
          if ((currentUsers >= maxCount) || (currentUsers == totalUsers)) {
            try {
              bool addAttachment = false;
              // Text that does not parse as a boolean leaves addAttachment false.
              bool.TryParse(addAttachments, out addAttachment);
              // 0x08 is always passed. 0x01 is added only when attachments are requested.
              int attachVal = 0x08;
              if (addAttachment) {
                attachVal |= 0x01;
              }
              // The counters are reset before Mail is called, so a COMException on one batch still
              // lets the next batch start from zero. The builder is cleared before Mail too, so
              // the names of a failed batch are not carried into the next one.
              totalUsers = totalUsers - currentUsers; currentUsers = 0; sep = string.Empty;
              string batchUsers = sb.ToString(); sb.Clear();
              ((IQCResource2)GetOtaResource()).Mail(batchUsers, ccUsers, attachVal, subject, comment);
              // CC recipients receive only the first batch that is sent successfully. A failed
              // batch leaves ccUsers unchanged for the next one.
              ccUsers = string.Empty;
            } catch (System.Runtime.InteropServices.COMException e) {
              // These three codes produce the missing email address message. Any other COM error
              // is reported with its code and text. Either way the loop carries on with the next
              // batch.
              switch (e.ErrorCode) {
                case -2147220457:
                case -2147220455:
                case -2147220094:
                  RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.",""));
                  break;
                default:
                  RulesetContext.AddPostProcessingMessage(new PostProcessMessage("Error sending email", "Error sending email\nCode: " + e.ErrorCode.ToString() + "\nMessage:" + e.Message,""));
                  break;
              }
            }
          }
        }
      }
    }

    #endregion
    #endregion

    #endregion


  }
}
