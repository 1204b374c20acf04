/*
 * Clones the selected ALM resource or resource folder through the OTA copy-and-paste interface and
 * returns the new item's ID as a string. Each method copies the selected item from its parent's
 * factory and pastes it back into the same parent. It ignores one specific COM error code from the
 * paste, then queries that factory with a name-prefix filter ordered by ID to pick out the copy.
 * Both methods rely on shared state in the partial class: the selected otaResource or
 * otaResourceFolder, the _almHelper connection and _logger.
 */
using Mercury.TD.Client.Ota.QC9;
using System;
using log4net;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmResourceData : IAlmResourceData, ISystemEntitySupportLockable
    {
        /// <summary>
        /// Precondition: otaResource must be set, otherwise an InvalidOperationException is logged
        /// as a warning and thrown before any COM call is made.
        /// </summary>
        private string CloneResource()
        {
            _logger.Trace("CloneResource::");

            if (this.otaResource == null)
            {
                var exception = new InvalidOperationException("No resource selected for clone.");
                _logger.Warn(exception.Message, exception);
                throw (exception);
            }

            string nameOriginal = this.otaResource.Name;

            QCResourceFolderFactory QCResourceFolderFactory = _almHelper.otaTDConn.QCResourceFolderFactory;
            // The parent folder is looked up by ParentId because both the paste target and the
            // later search use that folder's resource factory.
            QCResourceFolder otaResourceParentFolder = (QCResourceFolder)QCResourceFolderFactory[this.otaResource.ParentId];
            QCResourceFactory QCResourceFactory = (QCResourceFactory)otaResourceParentFolder.QCResourceFactory;
            ISupportCopyPaste ISupportCopyPaste_QCResourceFactory = (ISupportCopyPaste)QCResourceFactory;

            // The string returned by the copy is passed unchanged to the paste, which reads back
            // what was copied.
            string fileList = ISupportCopyPaste_QCResourceFactory.CopyToClipBoard(this.otaResource.ID.ToString(), 0, "");

            try
            {
                // Pasting with the parent's own ID places the copy beside the original in the same
                // folder.
                ISupportCopyPaste_QCResourceFactory.PasteFromClipBoard(fileList, otaResourceParentFolder.ID.ToString(), 0, -1);

            }
            catch (System.Runtime.InteropServices.COMException cex)
            {
                // The error code -2147220422 is expected here and ignored.
                // Other errors are rethrown.
                if (cex.ErrorCode != -2147220422)
                {
                    // Only the one listed code is tolerated; any other COM error is wrapped, with
                    // the COM exception kept as the inner exception.
                    var exception = new InvalidOperationException("Error creating resource clone.", cex);

                    _logger.Error(exception.Message, exception);
                    throw (exception);
                }
            }

            TDFilter ordersTDFilter = (TDFilter)QCResourceFactory.Filter;
            // For a resource named Report the filter value becomes "Report*" in quotes, a prefix
            // pattern, so the original and any copy whose name begins with Report can both be in
            // the list.
            ordersTDFilter["RSC_NAME"] = "\"" + nameOriginal + "*\"";
            // Ordering by RSC_ID makes the list position follow the IDs rather than the names.
            ordersTDFilter.set_Order("RSC_ID", 1);
            ordersTDFilter.set_OrderDirection("RSC_ID", 1);
            List olist = ordersTDFilter.NewList();

            try
            {
                // Any failure here, such as an empty list or a wrong cast, is rethrown as "Could
                // not find cloned resource."
                QCResource testSetFolder = (QCResource)olist[1];

                return testSetFolder.ID.ToString();

            }
            catch(Exception ex)
            {
                var exception = new InvalidOperationException("Could not find cloned resource.", ex);

                _logger.Error(exception.Message, exception);
                throw (exception);
            }

        }

        /// <summary>
        /// Follows the same steps as CloneResource, but the parent comes from the tree node's
        /// Father instead of a lookup by ParentId.
        /// </summary>
        private string CloneResourceFolder()
        {
            _logger.Trace("CloneResourceFolder::");

            if (this.otaResourceFolder == null)
            {
                var exception = new InvalidOperationException("No resource folder selected for clone.");
                _logger.Warn(exception.Message, exception);
                throw (exception);
            }

            ISysTreeNode2 ISysTreeNode2_QCResourceFolder = (ISysTreeNode2)this.otaResourceFolder;

            string currentResourceFolderId = this.otaResourceFolder.ID.ToString();
            string currentResourceFolderName = ISysTreeNode2_QCResourceFolder.Name;
            
            QCResourceFolder otaResourceFolderParent = (QCResourceFolder)ISysTreeNode2_QCResourceFolder.Father;
            QCResourceFolderFactory QCResourceFolderFactory = (QCResourceFolderFactory)otaResourceFolderParent.QCResourceFolderFactory;
            ISupportCopyPaste ISupportCopyPaste_QCResourceFolderFactory = (ISupportCopyPaste)QCResourceFolderFactory;

            string originalResourceFolder = ISupportCopyPaste_QCResourceFolderFactory.CopyToClipBoard(currentResourceFolderId, 0, "");

            try
            {
                ISupportCopyPaste_QCResourceFolderFactory.PasteFromClipBoard(originalResourceFolder, otaResourceFolderParent.ID.ToString(), 0, -1);
            }
            catch(System.Runtime.InteropServices.COMException cex)
            {
                // The error code -2147218449 is expected here and ignored.
                // Other errors are rethrown.
                if (cex.ErrorCode != -2147218449)
                {
                    var exception = new InvalidOperationException("Error creating test set folder clone.", cex);

                    _logger.Error(exception.Message, exception);
                    throw (exception);
                }
            }

            TDFilter ordersTDFilter = (TDFilter)QCResourceFolderFactory.Filter;
            // The folder's name is turned into the same kind of quoted prefix pattern on RFO_NAME.
            ordersTDFilter["RFO_NAME"] = "\"" + currentResourceFolderName + "*\"";
            ordersTDFilter.set_Order("RFO_ID", 1);
            ordersTDFilter.set_OrderDirection("RFO_ID", 1);
            List olist = ordersTDFilter.NewList();

            try
            {
                QCResourceFolder testSetFolder = (QCResourceFolder)olist[1];
                // This throw is caught by the catch below, so the caller receives it as the inner
                // exception of "Could not find cloned test set folder."
                if (testSetFolder.ID.ToString() == currentResourceFolderId)
                    throw new InvalidOperationException("Only the original resource folder was found.");

                return testSetFolder.ID.ToString();
            }
            catch (Exception ex)
            {
                var exception = new InvalidOperationException("Could not find cloned test set folder.", ex);

                _logger.Error(exception.Message, exception);
                throw (exception);
            }
        }
    }
}
