/*
 * Immutable record of one ALM database with its id, name, type, connection string, native-auth
 * flag and admin credentials, all fixed at construction because every setter is private.
 */
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Interfaces.SApiHelper;

namespace Telsatra.AgiliProve.ALM.Data.Model.SApiHelper
{
    public class AlmDBInfo : IAlmDBInfo
    {
        public int Id { get; private set; }
        public string Name { get; private set; }
        public AlmDBType Type { get; private set; }
        public string ConnStr { get; private set; }
        public bool NativeAuth { get; private set; }
        public string AdminUser { get; private set; }
        public string AdminPassword { get; private set; }

        /// <summary>
        /// Copies each argument straight into its property without checks, so null or empty strings
        /// are kept as given.
        /// </summary>
        public AlmDBInfo(int id, string name, AlmDBType type, string connStr, bool nativeAuth, string adminUser, string adminPassword)
        {
            this.Id = id;
            this.Name = name;
            this.Type = type;
            this.ConnStr = connStr;
            this.NativeAuth = nativeAuth;
            this.AdminUser = adminUser;
            this.AdminPassword = adminPassword;
        }
    }
}
