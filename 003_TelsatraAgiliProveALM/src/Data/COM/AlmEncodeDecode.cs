/*
 * Converts password strings to and from text made of "TWO:" followed by dash-separated numbers.
 * The constructor splits the MAPPINGS table into two dictionaries, one for each lookup direction.
 * encodePwd maps each character to its table code and XORs it with the previous output number.
 * decodePwd undoes the chain by XORing each number with the number before it and then looking the
 * result up as a character.
 */
using Telsatra.AgiliProve.Core.API.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    class AlmEncodeDecode
    {
        // ----------------------------------------------------------------------------
        //
        // Alm Complaint Encoding/Decoding
        //
        // ----------------------------------------------------------------------------
        private Dictionary<int, string> translateTableValues = new Dictionary<int, string>();
        private Dictionary<string, int> translateTableChars = new Dictionary<string, int>();

        const string MAPPINGS = "109:!;78:\";56:#;115:$;188:%;150:&;199:(;79:);72:*;65:+;95:,;181:-;91:.;103:/;9:0;33:1;24:2;49:3;3:4;247:5;160:6;168:7;53:8;195:9;101::;167:;;48:<;212:=;23:>;203:?;124:@;4:A;74:B;184:C;131:D;125:E;108:F;81:G;77:H;239:I;14:J;215:K;70:L;240:M;201:N;237:O;36:P;22:Q;205:R;211:S;45:T;15:U;97:V;144:W;43:X;75:Y;89:Z;58:[;6:\\;13:];136:^;222:_;20:a;157:b;135:c;191:d;119:e;113:f;12:g;106:h;209:i;232:j;180:k;117:l;141:m;171:n;245:o;19:p;229:q;118:r;121:s;59:t;177:u;217:v;84:w;228:x;254:y;214:z;104:{;76:|;52:};68:~;";

        public AlmEncodeDecode()
        {
            // Define table values and table chars
            string[] mappingSplit = MAPPINGS.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            foreach(string ss in mappingSplit)
            {
                string k = ss.GetTextBefore(":");
                string v = ss.GetTextAfter(":");

                try
                {
                    // A code or character already present makes Add throw; the exception is
                    // printed to the console and the loop goes on with the remaining entries.
                    translateTableValues.Add(int.Parse(k), v);
                    translateTableChars.Add(v, int.Parse(k));
                } catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                }
            }
        }

        public string decodePwd(string encoded)
        {
            string[] arrStr = encoded.GetTextAfter("TWO:").Split("-".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
            int lastTranslateCode = 0;
            StringBuilder result = new StringBuilder();

            foreach(string s in arrStr)
            {
                int prec = int.Parse(s);
                // Encoding stored prec = previous ^ code, so XOR with the previous raw number
                // gives the code back; the first number is XORed with 0 and is the code itself,
                // and the chain carries raw numbers, not decoded codes.
                int translateCode = prec ^ lastTranslateCode;
               
                result.Append(translateTableValues[translateCode]);
                lastTranslateCode = prec;
            }

            return result.ToString();
        }

        public string encodePwd(string pwd)
        {
            char[] arrChar = pwd.ToCharArray();
            StringBuilder result = new StringBuilder();
            string dash = "";
            int lastTranslateCode = 0;
            result.Append("TWO:");

            foreach(char c in arrChar)
            {
                // A character with no table entry throws KeyNotFoundException, and nothing is
                // returned.
                int translateCode = translateTableChars[c.ToString()];
                // Chaining makes each number depend on all earlier ones: for two characters with
                // codes 5 and 3 the result is TWO:5-6, since 0^5=5 and 5^3=6.
                int prec = lastTranslateCode ^ translateCode;

                result.Append(dash + prec.ToString());
                dash = "-";
                lastTranslateCode = prec;
            }

            return result.ToString();
        }
  
    }
}
