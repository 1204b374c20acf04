/*
 * Fetches a named customization list from an OTA TDConnection by casting its Customization
 * property and indexing its Lists by name.
 */
using log4net;
using Mercury.TD.Client.Ota.QC9;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Config;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.Integration.Helpers
{
    class OtaHelper
    {
        public static CustomizationList GetCustomizationList(TDConnection otaTDConn, string listName)
        {
            CustomizationList s = ((Customization)otaTDConn.Customization).Lists[listName];

            return s;
        }

    }
}
