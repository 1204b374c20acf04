/*
 * Turns signature records into readable text, either plain with CRLF line ends or as an HTML page
 * with <br /> breaks. The public method walks the list, puts the separator between entries and
 * wraps the HTML form in html and body tags. The private overload formats each single signature.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using log4net;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.API.Helper
{
    public static class SignatureRepresentationHelper
    {
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Formats one signature as signer, UTC time and meaning, then an optional URL line, then
        /// the signature ID. The ID line has no trailing break, so the caller decides what follows.
        /// </summary>
        private static string BuildAlmSignatureRepresentation(ISignatureSimple signatureSimple,
            string dateTimeFormat,
            string puid,
            string url,
            string domain,
            string project,
        bool isHtml)
        {
            _logger.Trace($"BuildAlmSignatureRepresentation::signatureSimple({signatureSimple.LogParam()})  dateTimeFormat({dateTimeFormat.LogParam()})  puid({puid.LogParam()})  url({url.LogParam()})  domain({domain.LogParam()})  project({project.LogParam()})");

            var sb = new StringBuilder();
            if (isHtml)
            {
                // The caller's format is spliced into the placeholder, so yyyy-MM-dd HH:mm:ss
                // gives {2:yyyy-MM-dd HH:mm:ss}. The time is converted to UTC first, and the
                // invariant culture fixes separators and month names.
                sb.AppendFormat(CultureInfo.InvariantCulture, "Signed by: {0} ({1}) on {2:" + dateTimeFormat + "} GMT. Meaning: {3}<br />", signatureSimple.UserFullName,
                    signatureSimple.UserId, signatureSimple.DateApplied.ToUniversalTime(), signatureSimple.Meaning);
                // The URL line appears only when url, domain and project are all non-null; a
                // single null drops the whole line.
                if (url != null && domain != null && project != null)
                {
                    sb.AppendFormat("    URL: {0}  Domain/Project: {1}/{2}<br />", url, domain, project);
                }
                // Joins puid and the signature Id with a colon; for example, P1 and 42 give P1:42.
                sb.AppendFormat             ("   Signature ID: {0}:{1}", puid, signatureSimple.Id);
            }
            else
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "Signed by: {0} ({1}) on {2:" + dateTimeFormat + "} GMT. Meaning: {3}\r\n", signatureSimple.UserFullName,
                    signatureSimple.UserId, signatureSimple.DateApplied.ToUniversalTime(), signatureSimple.Meaning);
                if (url != null && domain != null && project != null)
                {
                    sb.AppendFormat("    URL: {0}  Domain/Project: {1}/{2}\r\n", url, domain, project);
                }
                sb.AppendFormat             ("   Signature ID: {0}:{1}", puid, signatureSimple.Id);
            }
            return sb.ToString();
        }

        /// <summary>
        /// curSep starts empty and becomes the separator after the first entry, so separators fall
        /// only between entries. An empty list yields an empty string in plain mode, and only the
        /// html and body tags in HTML mode.
        /// </summary>
        public static string BuildAlmSignatureRepresentation(List<ISignatureSimple> signatureSimples,
            string separator,
            string dateTimeFormat,
            string puid,
            string url,
            string domain,
            string project,
            bool isHtml)
        {
            _logger.Trace($"BuildAlmSignatureRepresentation::signatureSimples({signatureSimples.LogParam()})  separator({separator.LogParam()})  dateTimeFormat({dateTimeFormat.LogParam()})  puid({puid.LogParam()})  url({url.LogParam()})  domain({domain.LogParam()})  project({project.LogParam()})");

            var sb = new StringBuilder();
            string curSep = "";
            string nextSep = separator;

            if (isHtml)
            {
                sb.AppendLine("<html>");
                sb.AppendLine("<body>");
                // Each CRLF in the separator gains a <br /> before it; for example, two CRLFs
                // become two <br /> breaks, so blank lines still show in the page.
                nextSep = separator.Replace("\r\n", "<br />" + "\r\n");
            }

            foreach (var signatureSimple in signatureSimples)
            {
                sb.Append(curSep + BuildAlmSignatureRepresentation(signatureSimple, dateTimeFormat, puid, url, domain, project,
                        isHtml));
                curSep = nextSep;
            }

            if (isHtml)
            {
                sb.AppendLine("</body>");
                sb.AppendLine("</html>");
            }
            return sb.ToString();
        }
    }
}
