/*
 * Adds a private int-backed enum with two constants to the partial AlmHelperCOM class.
 */
using System;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmHelperCOM : IAlmHelper, System.IDisposable
    {
        private enum OTA_ATTACH_NAME_TYPE : int
        {
            /// <summary>
            /// Explicit values keep each integer code fixed even if the members are reordered.
            /// </summary>
            REPOSITORY_NAME = 0,
            ORIGINAL_NAME = 1,
        }
    }
}
