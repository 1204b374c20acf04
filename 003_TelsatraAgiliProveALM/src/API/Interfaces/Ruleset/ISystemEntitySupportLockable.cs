/*
 * Declares version-control checkout, check-in and undo, plus two separate pairs of lock and unlock
 * calls, named plain and hard. CheckOut reports whether it checked out through out
 * checkOutPerformed, and it must assign that flag on every normal return.
 */
namespace Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset
{
    public interface ISystemEntitySupportLockable
    {
        bool IsVersionControl();
        bool IsCheckedOut();
        string GetCheckedOutByUser();
        /// <summary>
        /// allowAlreadyCheckedOut and checkOutPerformed let a caller tell a new checkout apart from
        /// one that already existed.
        /// </summary>
        void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed);
        void CheckIn(string comment, bool allowAlreadyCheckedIn);
        void UndoCheckOut(bool allowAlreadyCheckedIn);
        bool IsLocked();
        void LockObject();
        void UnlockObject();
        bool IsHardLocked();
        void AddHardLock();
        void RemoveHardLock();
    }
}
