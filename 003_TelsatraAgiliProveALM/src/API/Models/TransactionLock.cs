/*
 * Records the ALM entity locks taken during a transaction so they can be released one at a time or
 * all together. GetTransactionLock picks the data object for the entity type, loads the entity by
 * id, locks it and stores a TransactionLock holding the caller's key and the OTA object.
 * ReleaseLock later casts that object back to its OTA type and unlocks it. Recorded locks live
 * only in this instance's list, while loading and locking go through the data objects shared on
 * the IAlmHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Models
{
    /// <summary>
    /// Lock registry bound to one IAlmHelper. Each GetTransactionLock call appends an entry, so
    /// duplicate keys are possible, and release by key acts on the first match only.
    /// </summary>
    public class TransactionLocks
    {
        IAlmHelper _almHelper = null;
        /// <summary>
        /// Locks kept in the order they were taken; keys are not checked for uniqueness.
        /// </summary>
        List<TransactionLock> _TransactionLocks = new List<TransactionLock>();
        public TransactionLocks(IAlmHelper almHelper)
        {
            _almHelper = almHelper;
        }

        /// <summary>
        /// Loads, locks and records one entity. The type is matched case-sensitively against Req,
        /// Resource, Component, Test, TestSet, TSTest, Run and Defect. Any other value throws
        /// ArgumentException before anything is locked. If setup or locking throws, nothing is
        /// added to the list.
        /// </summary>
        public TransactionLock GetTransactionLock(string key, string entityType, string entityId )
        {
            switch (entityType)
            {
                case "Req":
                    // AlmSetup loads the entity with this id into the shared data object, and
                    // LockObject then locks what that object holds, so the two calls must stay in
                    // this order.
                    _almHelper.AlmReqData.AlmSetup(entityId, false);
                    _almHelper.AlmReqData.LockObject();
                    // The OTA object is taken now, while the data object still holds this entity.
                    // ReleaseLock needs this exact reference later to unlock it.
                    TransactionLock reqLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmReqData)_almHelper.AlmReqData).GetOtaReq() };
                    _TransactionLocks.Add(reqLock);
                    return reqLock;
                case "Resource":
                    _almHelper.AlmResourceData.AlmSetup(entityId, false);
                    _almHelper.AlmResourceData.LockObject();
                    TransactionLock resourceLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmResourceData)_almHelper.AlmResourceData).GetOtaResource() };
                    _TransactionLocks.Add(resourceLock);
                    return resourceLock;
                case "Component":
                    _almHelper.AlmComponentData.AlmSetup(entityId, false);
                    _almHelper.AlmComponentData.LockObject();
                    TransactionLock componentLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmComponentData)_almHelper.AlmComponentData).GetOtaComponent() };
                    _TransactionLocks.Add(componentLock);
                    return componentLock;
                case "Test":
                    _almHelper.AlmTestData.AlmSetup(entityId, false);
                    _almHelper.AlmTestData.LockObject();
                    TransactionLock testLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmTestData)_almHelper.AlmTestData).GetOtaTest() };
                    _TransactionLocks.Add(testLock);
                    return testLock;
                case "TestSet":
                    _almHelper.AlmTestSetData.AlmSetup(entityId, false);
                    _almHelper.AlmTestSetData.LockObject();
                    TransactionLock testSetLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmTestSetData)_almHelper.AlmTestSetData).GetOtaTestSet() };
                    _TransactionLocks.Add(testSetLock);
                    return testSetLock;
                case "TSTest":
                    // A test instance in a test set goes through the test set data object, using
                    // its separate TSTest setup and getter instead of AlmSetup.
                    _almHelper.AlmTestSetData.AlmTSTestSetup(entityId, false);
                    _almHelper.AlmTestSetData.LockObject();
                    TransactionLock tsTestLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmTestSetData)_almHelper.AlmTestSetData).GetOtaTSTest() };
                    _TransactionLocks.Add(tsTestLock);
                    return tsTestLock;
                case "Run":
                    _almHelper.AlmRunData.AlmSetup(entityId, false);
                    _almHelper.AlmRunData.LockObject();
                    TransactionLock runLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun() };
                    _TransactionLocks.Add(runLock);
                    return runLock;
                case "Defect":
                    _almHelper.AlmDefectData.AlmSetup(entityId, false);
                    _almHelper.AlmDefectData.LockObject();
                    TransactionLock defectLock = new TransactionLock() { Key = key, EntityType = entityType, EntityId = entityId, objRef = ((AlmDefectData)_almHelper.AlmDefectData).GetOtaDefect() };
                    _TransactionLocks.Add(defectLock);
                    return defectLock;
                default:
                    throw new ArgumentException("GetTransactionLock::  Entity Type " + entityType + " is not currently supported");
            }
           
        }

        /// <summary>
        /// Returns the internal list itself, not a copy. Changing it changes what the release
        /// methods later see and unlock.
        /// </summary>
        public List<TransactionLock>GetTransactionLocks()
        {
            return _TransactionLocks;
        }

        /// <summary>
        /// Unlocks and removes only the first lock whose key matches by string Equals; an unknown
        /// key does nothing. Every stored lock must have a non-null Key, since Equals is called on
        /// it.
        /// </summary>
        public void ReleaseTransactionLock(string key)
        {
            TransactionLock lock1 = _TransactionLocks.Where(o => o.Key.Equals(key)).FirstOrDefault();
            if (lock1 != null)
            {
                ReleaseLock(lock1);
                _TransactionLocks.Remove(lock1);
            }
        }

        /// <summary>
        /// Unlocks every recorded lock in the order taken, then empties the list. ReleaseLock
        /// swallows failures per entity, so one failed unlock does not stop the rest or keep
        /// entries in the list.
        /// </summary>
        public void ReleaseTransactionLocks()
        {
            foreach (TransactionLock lck in _TransactionLocks)
            {
                ReleaseLock(lck);
            }
            _TransactionLocks.Clear();
        }

        /// <summary>
        /// Casts objRef back to the OTA type that matches EntityType and calls UnLockObject. Each
        /// case swallows any exception, including a failed cast, so callers go on to remove the
        /// entry anyway. An EntityType outside the eight handled names falls through and does
        /// nothing.
        /// </summary>
        private void ReleaseLock(TransactionLock tl)
        {
            switch (tl.EntityType)
            {
                case "Req":
                    try
                    {
                        Req req = (Req)tl.objRef;
                        req.UnLockObject();
                    }
                    catch { }
                    break;
                case "Resource":
                    try
                    {
                        QCResource qcResource = (QCResource)tl.objRef;
                        qcResource.UnLockObject();
                    }
                    catch { }
                    break;
                case "Component":
                    try
                    {
                        Component component = (Component)tl.objRef;
                        component.UnLockObject();
                    }
                    catch { }
                    break;
                case "Test":
                    try
                    {
                        Test test1 = (Test)tl.objRef;
                        test1.UnLockObject();
                    }
                    catch { }
                    break;
                case "TestSet":
                    try
                    {
                        TestSet testSet = (TestSet)tl.objRef;
                        testSet.UnLockObject();
                    }
                    catch { }
                    break;
                case "TSTest":
                    try
                    {
                        TSTest tsTest = (TSTest)tl.objRef;
                        tsTest.UnLockObject();
                    }
                    catch { }
                    break;
                case "Run":
                    try
                    {
                        Run run1 = (Run)tl.objRef;
                        run1.UnLockObject();
                    }
                    catch { }
                    break;
                case "Defect":
                    try
                    {
                        // Defect locks were stored from GetOtaDefect and are released as OTA Bug
                        // objects.
                        Bug bug = (Bug)tl.objRef;
                        bug.UnLockObject();
                    }
                    catch { }
                    break;
            }  
        }

        /// <summary>
        /// Lists the keys of recorded locks of one entity type in the order taken; a type with no
        /// locks gives an empty list.
        /// </summary>
        public List<string> GetTransactionLockKeys(string entityType)
        {
            return _TransactionLocks.Where(o => o.EntityType.Equals(entityType)).Select(m => m.Key).ToList();
        }
    }
    /// <summary>
    /// One held lock: the caller's key, the entity type name and id as passed in, and the locked
    /// OTA object. That object is typed as object so one class covers every entity kind.
    /// </summary>
    public class TransactionLock
    {
        public string Key { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public object objRef { get; set; }
    }
}
