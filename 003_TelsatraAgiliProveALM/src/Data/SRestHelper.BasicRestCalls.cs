using System.Net.Http;
using System.Net.Http.Headers;

namespace Telsatra.AgiliProve.ALM.Data
{
   using Enums;
   using Model;
   using Types;

   public partial class SRestHelper : SAPIHelperBase
   {
   }
}
