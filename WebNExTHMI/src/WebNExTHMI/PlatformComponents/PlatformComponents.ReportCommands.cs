/*
 * Runs one report command described by a JSON string. The same string is used twice: once to
 * rebuild a DevExpress XtraReport, and once, parsed as a JObject, to read the command, file type,
 * location, name and mail fields through Tags_XtraReport keys. The command either prints the
 * report, exports it to a file in a directory, or exports it into memory and mails it as an
 * attachment. Mailing uses recipients and SMTP settings loaded through UFUserEditorComponent for
 * the shared projectDocument. The report and any memory stream are released in a finally block
 * whether the command finished or threw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Text.RegularExpressions;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DocumentManager.ComponentService;
using Newtonsoft.Json.Linq;
using UFProjectManager;
using UFUserEditor.ComponentService;

namespace WebNExTHMI.PlatformComponents
{
    public abstract partial class PlatformComponents
    {
        /// <summary>
        /// Returns true when the command completes. There is no catch block, so any failure (a bad
        /// cast, a file-system error, an SMTP error or an unsupported command) leaves as an
        /// exception, and false is never returned.
        /// </summary>
        public static bool SavePrintSendReport(string jsonoptions)
        {
            bool result = false;
            ExportFileType eExportFileType;
            ReportCommandType eReportCommandType;
            MemoryStream memoryStream = null;
            XtraReport xtraReport = XtraReport.FromJsonString(jsonoptions);
            try
            {
                IList<string> component;
                string exportLocation, filenameext, chEmailToAdd, chFrom, chFromAlias, chSubject, chBody;
                Dictionary<string, string> chEmailListTo;
                JObject jobj = (JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(jsonoptions);
                // Csv is the file type whenever the key is missing. The stored integer is cast
                // straight to the enum, so a number matching no case reaches the default branch
                // below and throws.
                eExportFileType = ExportFileType.Csv;
                if (jobj[Tags_XtraReport.ExportFileType] != null)
                {
                    eExportFileType = (ExportFileType)(int)jobj[Tags_XtraReport.ExportFileType];
                }
                // A missing command key leaves the enum's zero value, which then selects whichever
                // case that value matches.
                eReportCommandType = default(ReportCommandType);
                if (jobj[Tags_XtraReport.ReportCommand] != null)
                {
                    eReportCommandType = (ReportCommandType)(int)jobj[Tags_XtraReport.ReportCommand];
                }
                exportLocation = (string)jobj[Tags_XtraReport.ExportLocation];
                filenameext = (string)jobj[Tags_XtraReport.FileName];

                switch (eReportCommandType)
                {
                    case ReportCommandType.Print:
                        new PrintToolBase(xtraReport.PrintingSystem).Print();
                        break;
                    case ReportCommandType.Export:
                        // The directory is created on demand, so a path that does not exist yet
                        // still works.
                        if (!Directory.Exists(exportLocation))
                        {
                            Directory.CreateDirectory(exportLocation);
                        }
                        switch (eExportFileType)
                        {
                            case ExportFileType.Csv:
                                // The name from the JSON is the argument to a format string from
                                // Tags_XtraReport, which adds the extension. Each file type
                                // repeats the same pattern with its own format.
                                filenameext = String.Format(Tags_XtraReport.FileType_CSV, filenameext);
                                xtraReport.ExportToCsv(Tags_XtraReport.GetFilterFileNameWithExportLocation(exportLocation, filenameext));
                                break;
                            case ExportFileType.Xlsx:
                                filenameext = String.Format(Tags_XtraReport.FileType_XLSX, filenameext);
                                xtraReport.ExportToXlsx(Tags_XtraReport.GetFilterFileNameWithExportLocation(exportLocation, filenameext));
                                break;
                            case ExportFileType.Excel:
                                filenameext = String.Format(Tags_XtraReport.FileType_XLS, filenameext);
                                xtraReport.ExportToXls(Tags_XtraReport.GetFilterFileNameWithExportLocation(exportLocation, filenameext));
                                break;
                            case ExportFileType.Pdf:
                                filenameext = String.Format(Tags_XtraReport.FileType_PDF, filenameext);
                                xtraReport.ExportToPdf(Tags_XtraReport.GetFilterFileNameWithExportLocation(exportLocation, filenameext));
                                break;
                            default:
                                throw new Exception(Properties.Resources.NoUnsupportedCommandType);
                        }
                        break;
                    case ReportCommandType.Send:
                        chEmailToAdd = (string)jobj[Tags_XtraReport.Data];
                        chEmailListTo = new Dictionary<string, string>();
                        component = UFUserEditorComponent.GetSMTPSettings(projectDocument);
                        // Only the second colon-separated segment is passed to the user lookup:
                        // for "x:abc" the lookup gets "abc". A value with no colon leaves the
                        // dictionary empty, so the check below throws.
                        if (!String.IsNullOrEmpty(chEmailToAdd) && chEmailToAdd.Split(':').Count() > 1)
                        {
                            chEmailListTo = UFUserEditorComponent.GetUsersEmail(projectDocument, chEmailToAdd.Split(':')[1]);
                        }
                        // Mailing needs at least one recipient and exactly seven SMTP settings.
                        // The code reads them by index as default sender, host, port, SSL flag,
                        // authentication flag, user name and password.
                        if ((chEmailListTo == null) || chEmailListTo.Count() == 0 || component == null || component.Count != 7)
                        {
                            throw new Exception(Properties.Resources.InvalidEmailSettings);
                        }
                        chFrom = (string)jobj[Tags_XtraReport.From];
                        chFromAlias = (string)jobj[Tags_XtraReport.FromAlias];
                        chSubject = (string)jobj[Tags_XtraReport.Subject];
                        chBody = (string)jobj[Tags_XtraReport.AddlContent];
                        // A missing sender, or one that does not match the e-mail regex, falls
                        // back to the configured sender in slot 0.
                        if (String.IsNullOrEmpty(chFrom) || !IsValidEmailAddress(chFrom))
                        {
                            chFrom = component[0];
                        }
                        if (String.IsNullOrEmpty(chFromAlias))
                        {
                            chFromAlias = Properties.Resources.FromAlias;
                        }

                        memoryStream = new MemoryStream();
                        MailMessage message = new MailMessage();
                        Attachment att;
                        switch (eExportFileType)
                        {
                            case ExportFileType.Csv:
                                xtraReport.ExportToCsv(memoryStream);
                                // Rewinding is needed because the export leaves the stream
                                // position at its end, and the attachment reads from the current
                                // position; without it the attached file would be empty.
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                filenameext = String.Format(Tags_XtraReport.FileType_CSV, filenameext);
                                att = new Attachment(memoryStream, filenameext, Tags_XtraReport.MimeType_csv);
                                break;
                            case ExportFileType.Xlsx:
                                xtraReport.ExportToXlsx(memoryStream);
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                filenameext = String.Format(Tags_XtraReport.FileType_XLSX, filenameext);
                                att = new Attachment(memoryStream, filenameext, Tags_XtraReport.MimeType_xlsx);
                                break;
                            case ExportFileType.Excel:
                                xtraReport.ExportToXls(memoryStream);
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                filenameext = String.Format(Tags_XtraReport.FileType_XLS, filenameext);
                                att = new Attachment(memoryStream, filenameext, Tags_XtraReport.MimeType_xls);
                                break;
                            case ExportFileType.Pdf:
                                xtraReport.ExportToPdf(memoryStream);
                                memoryStream.Seek(0, SeekOrigin.Begin);
                                filenameext = String.Format(Tags_XtraReport.FileType_PDF, filenameext);
                                att = new Attachment(memoryStream, filenameext, Tags_XtraReport.MimeType_pdf);
                                break;
                            default:
                                throw new Exception(Properties.Resources.NoUnsupportedCommandType);
                        }
                        message.Attachments.Add(att);
                        message.From = new MailAddress(chFrom, chFromAlias);
                        // Keys serve as display names and values as addresses. Entries with an
                        // empty address are skipped, so only users with a stored address receive
                        // the message.
                        foreach (var item in chEmailListTo.Keys)
                        {
                            if (chEmailListTo[item].Length > 0)
                                message.To.Add(new MailAddress(chEmailListTo[item], item));
                        }
                        message.Subject = chSubject;
                        message.Body = chBody;

                        using (SmtpClient smtpClient = new SmtpClient(component[1]))
                        {
                            // The port is assigned when SSL is off or when a non-zero port is
                            // configured. For example, SSL "true" with port "465" sets 465, while
                            // SSL "true" with port "0" keeps the client's default port.
                            if (!Convert.ToBoolean(component[3]) || Convert.ToUInt16(component[2]) > 0)
                                smtpClient.Port = Convert.ToUInt16(component[2]);
                            smtpClient.EnableSsl = Convert.ToBoolean(component[3]);
                            // Explicit credentials replace the default ones only when the
                            // authentication flag is true and both the user name and the password
                            // are non-empty.
                            if (Convert.ToBoolean(component[4]) && component[5].Length > 0 && component[6].Length > 0)
                            {
                                smtpClient.UseDefaultCredentials = false;
                                smtpClient.Credentials = new NetworkCredential(component[5], component[6]);
                            }
                            // The send happens while memoryStream is still open, because the
                            // finally block disposes it only after this branch returns.
                            smtpClient.Send(message);
                        }
                        break;
                    default:
                        throw new Exception(Properties.Resources.NoUnsupportedCommandType);
                }
                result = true;
            }
            finally
            {
                // The null check covers the print and export paths, where no stream is ever
                // created.
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }
                if (xtraReport != null)
                {
                    xtraReport.Dispose();
                }
            }
            return result;
        }

        private static bool IsValidEmailAddress(string address)
        {
            // A new Regex is built from the pattern in Tags_XtraReport on every call. The caller
            // rejects empty senders before calling this, so only non-empty text is matched.
            return new Regex(Tags_XtraReport.EmailRegEx).IsMatch(address);
        }
    }
}
