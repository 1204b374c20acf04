/*
 * Builds IAlmHelper instances, all backed by the COM implementation, either from an implementation
 * type or around an already open TDConnection.
 */
using System;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.COM;

using log4net;


namespace Telsatra.AgiliProve.ALM.Data
{
  public class AlmHelperFactory
  {
    public static IAlmHelper Get(AlmImplType implType)
    {
      switch (implType)
      {
        case AlmImplType.COM:
          return new AlmHelperCOM("");
        default:
          // Any type other than COM is rejected here, so a new enum member needs its own case.
          throw new ArgumentException("Invalid Impl Type", "implType");
      }
    }

    public static IAlmHelper Get() => Get(AlmImplType.COM);

    public static IAlmHelper Get(TDConnection otaTDConn)
    {
      IAlmHelper tmpAlmHelper = new AlmHelperCOM(otaTDConn);
      return tmpAlmHelper;
    }
  }

}
