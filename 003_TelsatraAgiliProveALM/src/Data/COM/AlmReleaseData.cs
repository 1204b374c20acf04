/*
 * Reads the ALM release tree through the OTA COM objects of an AlmHelperCOM and turns folders,
 * releases and cycles into model items that carry backslash-joined paths. GetReleaseChildren and
 * GetReleaseCycles look up a parent object by ID, walk its child list, fill items (mostly from
 * factories built in the constructor) and sort them by name. The private path helpers build each
 * path by inserting names at the front of a StringBuilder while climbing parent links. The lock
 * members act on the otaRelease field, which StashState and RecoverStash save and restore together
 * with isNewRelease.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Factories;
using Newtonsoft.Json;


namespace Telsatra.AgiliProve.ALM.Data.COM
{
    [AnalyzeLogging]
    public class AlmReleaseData : IAlmReleaseData, ISystemEntitySupportLockable
    {
        #region Instance variables

        /// <summary>
        /// Static, so every instance shares one logger, named after the declaring type's full name
        /// through reflection.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Source of the OTA connection; every factory lookup in this class goes through it, so it
        /// must be non-null before any lookup method runs.
        /// </summary>
        AlmHelperCOM _almHelper = null;

        #endregion Instance variables

        /// <summary>
        /// Initializes a new instance of the AlmReleaseData class.
        /// </summary>
        /// <param name="almHelper"></param>
        public AlmReleaseData(AlmHelperCOM almHelper)
        {
            _logger.Trace($"<constructor>AlmReleaseData::almHelper({Log4NetExtensions.LogParam(almHelper)})");
            _almHelper = almHelper;

            // The lookup methods call GetNew on these factories, so they are built here rather
            // than on first use.
            releaseFolderItemFactory = new ModelFactory<ReleaseFolderItem>();
            cycleItemFactory = new ModelFactory<CycleItem>();
        }


        /// <summary>
        /// Returns true when a release with this numeric ID can be read; long.Parse throws on a
        /// non-numeric or out-of-range id before any lookup is made.
        /// </summary>
        public bool AlmEntityExists(string id)
        {
            _logger.Trace($"AlmEntityExists::id({Log4NetExtensions.LogParam(id)})");

            Mercury.TD.Client.Ota.QC9.ReleaseFactory otaReleaseFactory = (Mercury.TD.Client.Ota.QC9.ReleaseFactory)_almHelper.otaTDConn.ReleaseFactory;
            Mercury.TD.Client.Ota.QC9.Release testRelease = (Mercury.TD.Client.Ota.QC9.Release)otaReleaseFactory[long.Parse(id)];

            // Any attempt to read a property will fail if the release does not exist
            bool exists = true;
            // The factory indexer hands back an object without checking it, so reading Name is the
            // probe: any exception it raises is swallowed and reported as false.
            try { string test = testRelease.Name; } catch { exists = false; }
            return exists;
        }


        public IRulesetContext RulesetContext { get { return _rulesetContext; } set { _rulesetContext = value; } }
        IRulesetContext _rulesetContext = null;

        /// <summary>
        /// With -1 returns only the root folder (ParentId -1, no releases, result Id left unset);
        /// otherwise returns the folder's direct subfolders and releases, each list sorted by name.
        /// </summary>
        public IReleaseTreeItems GetReleaseChildren(long releaseFolderId)
        {
            _logger.Trace($"GetReleaseChildren::releaseFolderId({Log4NetExtensions.LogParam(releaseFolderId)})");

            if (releaseFolderId == -1)
            {
                // Get release folder root

                IReleaseTreeItems releaseTreeItems = new ReleaseTreeItems();

                Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory otaReleaseFolderFactory = (Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory)_almHelper._otaTDConn.ReleaseFolderFactory;
                Mercury.TD.Client.Ota.QC9.ReleaseFolder otaReleaseRootFolder = (Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaReleaseFolderFactory.Root;
                IReleaseFolderItem releaseFolderItem = releaseFolderItemFactory.GetNew();
                releaseFolderItem.Name = otaReleaseRootFolder.Name;
                releaseFolderItem.Id = otaReleaseRootFolder.ID;
                releaseFolderItem.ParentId = -1;
                releaseFolderItem.Path = GetFolderPath(otaReleaseRootFolder);
                releaseTreeItems.ReleaseFolderItems.Add(releaseFolderItem);

                return releaseTreeItems;

            }
            else
            {
                // Get release folder

                IReleaseTreeItems releaseTreeItems = new ReleaseTreeItems();

                Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory otaReleaseFolderFactory = (Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory)_almHelper.otaTDConn.ReleaseFolderFactory;
                Mercury.TD.Client.Ota.QC9.ReleaseFolder otaReleaseFolder = (Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaReleaseFolderFactory[releaseFolderId];

                releaseTreeItems.Id = otaReleaseFolder.ID;

                // Read subfolders

                Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory otaTestFolderFactory = (Mercury.TD.Client.Ota.QC9.ReleaseFolderFactory)otaReleaseFolder.ReleaseFolderFactory;
                // The same filter string is passed unchanged to NewList here and for the release
                // and cycle lists below.
                Mercury.TD.Client.Ota.QC9.List otaFilteredFolders = otaTestFolderFactory.NewList("[force_refresh]");

                // OTA lists are read by index from 1 to Count inclusive; an empty list skips the
                // loop and leaves the collection empty.
                for (int i = 1; i <= otaFilteredFolders.Count; i++)
                {
                    Mercury.TD.Client.Ota.QC9.ReleaseFolder otaFolder = (Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaFilteredFolders[i];
                    IReleaseFolderItem releaseFolderItem = releaseFolderItemFactory.GetNew();
                    releaseFolderItem.Name = otaFolder.Name;
                    releaseFolderItem.Id = otaFolder.ID;
                    // ParentId comes from each child's Parent object, so for direct children it
                    // matches the folder that was looked up.
                    releaseFolderItem.ParentId = otaFolder.Parent.ID;
                    releaseFolderItem.Path = GetFolderPath(otaFolder);
                    releaseTreeItems.ReleaseFolderItems.Add(releaseFolderItem);
                }

                // Read releases

                Mercury.TD.Client.Ota.QC9.ReleaseFactory otaReleaseFactory = otaReleaseFolder.ReleaseFactory;
                Mercury.TD.Client.Ota.QC9.List otaFilteredReleases = otaReleaseFactory.NewList("[force_refresh]");

                for (int i = 1; i <= otaFilteredReleases.Count; i++)
                {
                    Mercury.TD.Client.Ota.QC9.Release otaRelease = (Mercury.TD.Client.Ota.QC9.Release)otaFilteredReleases[i];
                    // Release items are created with new, unlike folder and cycle items, which
                    // come from the factories.
                    IReleaseItem releaseItem = new ReleaseItem();
                    releaseItem.Id = otaRelease.ID;
                    releaseItem.Name = otaRelease.Name;
                    releaseItem.Path = GetReleasePath(otaRelease);
                    releaseItem.ParentId = otaRelease.Parent.ID;
                    releaseTreeItems.ReleaseItems.Add(releaseItem);
                }

                // Sort the results by name

                releaseTreeItems.ReleaseFolderItems.Sort(delegate(IReleaseFolderItem a, IReleaseFolderItem b) { return a.Name.CompareTo(b.Name); });
                // Folders and releases are sorted as separate lists with string.CompareTo, so the
                // two kinds are never interleaved in the result.
                releaseTreeItems.ReleaseItems.Sort(delegate (IReleaseItem a, IReleaseItem b) { return a.Name.CompareTo(b.Name); });

                return releaseTreeItems;
            }
        }


        /// <summary>
        /// Returns the cycles directly under one release, sorted by name; a release without cycles
        /// gives an empty list.
        /// </summary>
        public List<ICycleItem> GetReleaseCycles(long releaseId)
        {
            _logger.Trace($"GetReleaseCycles::releaseId({Log4NetExtensions.LogParam(releaseId)})");

            List<ICycleItem> cycleItems = new List< ICycleItem >();

            Mercury.TD.Client.Ota.QC9.ReleaseFactory otaReleaseFactory = (Mercury.TD.Client.Ota.QC9.ReleaseFactory)_almHelper.otaTDConn.ReleaseFactory;
            Mercury.TD.Client.Ota.QC9.Release otaRelease = (Mercury.TD.Client.Ota.QC9.Release)otaReleaseFactory[releaseId];

            // Read cycle

            Mercury.TD.Client.Ota.QC9.CycleFactory otaCycleFactory = (Mercury.TD.Client.Ota.QC9.CycleFactory)otaRelease.CycleFactory;
            Mercury.TD.Client.Ota.QC9.List otaFilteredCycles = otaCycleFactory.NewList("[force_refresh]");

            for (int i = 1; i <= otaFilteredCycles.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Cycle otaFilteredCycle = (Mercury.TD.Client.Ota.QC9.Cycle)otaFilteredCycles[i];
                ICycleItem cycleItem = cycleItemFactory.GetNew();
                cycleItem.Id = otaFilteredCycle.ID;
                cycleItem.Name = otaFilteredCycle.Name;
                cycleItem.ParentId = otaFilteredCycle.Parent.ID;
                // For cycle "C" under release "Rel" in folder "F" (ID 5) under folder ID 1 named
                // "Root", the path is "Root\F\Rel\C".
                cycleItem.Path = GetCyclePath(otaFilteredCycle);
                cycleItems.Add(cycleItem);
            }

            // Sort the results by name

            cycleItems.Sort(delegate (ICycleItem a, ICycleItem b) { return a.Name.CompareTo(b.Name); });

            return cycleItems;
        }

        #region ISystemEntitySupportLockable

        public string EntityType { get { return "Release"; } }
        public IVirtualFieldSupport VirtualFieldSupport { get; set; }

        /// <summary>
        /// A new release reports an empty ID without touching otaRelease; otherwise the ID is read
        /// from the OTA object.
        /// </summary>
        public string Id { get { return ((isNewRelease) ? "" : otaRelease.ID.ToString()); } }

        public bool IsVersionControl()
        {
            _logger.Trace($"IsVersionControl::");
            // Reports the helper's version-control setting, so the answer is the same for every
            // release on that connection.
            return _almHelper.IsVersionControlEnabled();
        }

        public bool IsCheckedOut()
        {
            _logger.Trace($"IsCheckedOut::");
            throw new NotImplementedException();
        }

        public string GetCheckedOutByUser()
        {
            _logger.Trace($"GetCheckedOutByUser::");
            throw new NotImplementedException();
        }

        public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
        {
            _logger.Trace($"CheckOut::comment({Log4NetExtensions.LogParam(comment)})  allowAlreadyCheckedOut({Log4NetExtensions.LogParam(allowAlreadyCheckedOut)})");
            throw new NotImplementedException();
        }

        public void CheckIn(string comment, bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"CheckIn::comment({Log4NetExtensions.LogParam(comment)})  allowAlreadyCheckedIn({Log4NetExtensions.LogParam(allowAlreadyCheckedIn)})");
            throw new NotImplementedException();
        }

        public void UndoCheckOut(bool allowAlreadyCheckedIn)
        {
            _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({Log4NetExtensions.LogParam(allowAlreadyCheckedIn)})");
            throw new NotImplementedException();
        }

        /// <summary>
        /// Any failure reading the lock state, including a null otaRelease, is reported as not
        /// locked rather than thrown.
        /// </summary>
        public bool IsLocked()
        {
            _logger.Trace($"IsLocked::");

            try
            {
                return otaRelease.IsLocked;
            }
            catch
            {
                return false;
            }
        }

        public void LockObject()
        {
            _logger.Trace($"LockObject::");

            try
            {
                // With no OTA release held there is nothing to lock, so the call returns quietly
                // instead of throwing.
                if(otaRelease == null)
                {
                    return;
                }
                // A debug line is written only when the OTA LockObject call returns true.
                if (otaRelease.LockObject() == true) _logger.Debug($"LockObject refreshed data ReleaseId(" + Id + ")");
            }
            catch (Exception ex)
            {
                _logger.Error($"LockObject threw an exception", ex);
                // The bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        public void UnlockObject()
        {
            _logger.Trace($"UnlockObject::");

            try
            {
                if (otaRelease == null)
                {
                    return;
                }
                // The result of UnLockObject is not checked; only exceptions are logged and passed
                // on.
                otaRelease.UnLockObject();
            }
            catch (Exception ex)
            {
                _logger.Error($"LockObject threw an exception", ex);
                throw;
            }
        }

        public bool IsHardLocked()
        {
            _logger.Trace($"IsHardLocked::");
            // Hard locks are not offered for releases: these three members always throw
            // NotSupportedException.
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void AddHardLock()
        {
            _logger.Trace($"AddHardLock::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public void RemoveHardLock()
        {
            _logger.Trace($"RemoveHardLock::");
            throw new NotSupportedException("Hard Lock is not supported for Requirement");
        }

        public Mercury.TD.Client.Ota.QC9.Release GetOtaRelease()
        {
            _logger.Trace($"GetOtaRelease::");
            // Returns the field as held, which can be null.
            return otaRelease;
        }

        #endregion ISystemEntitySupportLockable

        #region Data

        Mercury.TD.Client.Ota.QC9.Release otaRelease = null;
        /// <summary>
        /// Starts true, so Id returns an empty string until this flag is cleared.
        /// </summary>
        bool isNewRelease = true;

        IModelFactory<IReleaseFolderItem> releaseFolderItemFactory = null;

        IModelFactory<ICycleItem> cycleItemFactory = null;

        /// <summary>
        /// Snapshot slots for StashState; until it runs they hold false and null.
        /// </summary>
        bool Stash_isNewRelease;
        Mercury.TD.Client.Ota.QC9.Release Stash_otaRelease;

        #endregion Data

        #region Stash methods

        public void StashState()
        {
            _logger.Trace($"StashState::");

            // Only references are saved, so later changes made through the same OTA object are not
            // undone by RecoverStash.
            Stash_isNewRelease = isNewRelease;
            Stash_otaRelease = otaRelease;
        }


        /// <summary>
        /// StashState must run first: otherwise isNewRelease becomes false and otaRelease null, and
        /// reading Id would then throw.
        /// </summary>
        public void RecoverStash()
        {
            _logger.Trace($"RecoverStash::");

            isNewRelease = Stash_isNewRelease;
            otaRelease = Stash_otaRelease;
        }

        #endregion Stash methods

        #region Private methods

        /// <summary>
        /// Prepends this folder's name and a backslash, then recurses to its parent until it has
        /// handled the folder whose ID is 1, so the names end up in root-first order.
        /// </summary>
        void AppendFolderParent(Mercury.TD.Client.Ota.QC9.ReleaseFolder otaParentReleaseFolder, StringBuilder sb)
        {
            _logger.Trace($"AppendFolderParent::otaParentReleaseFolder({Log4NetExtensions.LogParam(otaParentReleaseFolder)})  sb({Log4NetExtensions.LogParam(sb)})");

            sb.Insert(0, otaParentReleaseFolder.Name + "\\");
            if (otaParentReleaseFolder.ID != 1)
            {
                AppendFolderParent((Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaParentReleaseFolder.Parent, sb);
            }
        }

        /// <summary>
        /// Inserts the cycle name, then its release name, then the release's folder chain, each at
        /// the front of the builder.
        /// </summary>
        private string GetCyclePath(Mercury.TD.Client.Ota.QC9.Cycle otaCycle)
        {
            _logger.Trace($"GetCyclePath::otaCycle({Log4NetExtensions.LogParam(otaCycle)})");

            StringBuilder sb = new StringBuilder();

            sb.Insert(0, otaCycle.Name);

            Mercury.TD.Client.Ota.QC9.Release otaRelease = (Mercury.TD.Client.Ota.QC9.Release)otaCycle.Parent;
            sb.Insert(0, otaRelease.Name + "\\");

            AppendFolderParent((Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaRelease.Parent, sb);

            return sb.ToString();
        }


        /// <summary>
        /// A folder with ID 1 yields just its own name; a folder "F" whose parent is ID 1 named
        /// "Root" yields "Root\F".
        /// </summary>
        private string GetFolderPath(Mercury.TD.Client.Ota.QC9.ReleaseFolder otaReleaseFolder)
        {
            _logger.Trace($"GetFolderPath::otaReleaseFolder({Log4NetExtensions.LogParam(otaReleaseFolder)})");

            StringBuilder sb = new StringBuilder();

            sb.Insert(0, otaReleaseFolder.Name);
            // The check stops the climb at ID 1, so that folder's parent is never read.
            if (otaReleaseFolder.ID != 1)
            {
                AppendFolderParent((Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaReleaseFolder.Parent, sb);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Release "Rel" in folder "F" under folder ID 1 named "Root" gives "Rel", then "F\Rel",
        /// then "Root\F\Rel".
        /// </summary>
        private string GetReleasePath(Mercury.TD.Client.Ota.QC9.Release otaRelease)
        {
            _logger.Trace($"GetReleasePath::otaRelease({Log4NetExtensions.LogParam(otaRelease)})");

            StringBuilder sb = new StringBuilder();

            sb.Insert(0, otaRelease.Name);
            AppendFolderParent((Mercury.TD.Client.Ota.QC9.ReleaseFolder)otaRelease.Parent, sb);

            return sb.ToString();
        }

        #endregion Private methods
    }
}
