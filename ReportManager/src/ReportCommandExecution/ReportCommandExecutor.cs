/*
 * Runs one report command: it either exports a prepared report to a file or mails it as an
 * attachment. ExecuteCommand reads its options from an untyped dictionary and stores the report
 * parameter list on the executor and the row and timeout limits on its ReportServiceHelper. It
 * then branches on the command type. In both branches the helper builds an XtraReport from the
 * stored parameters, CreateDocument renders it, and it is exported in the chosen format. Results
 * are logged, and in interactive mode they also go through ReportStatus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Text.RegularExpressions;
using DevExpress.XtraReports.UI;
using DocumentManager.ComponentService;
using log4net;
using ReportManager.ComponentService;
using ReportManager.Properties;
using ReportManager.ReportService;
using ReportParameters;
using ReportSettings.Documents;
using StringTable;

namespace ReportCommandExecution
{
    /// <summary>
    /// Each instance serves one document through one helper. _parameters and the helper's limits
    /// persist between calls, so a later call that omits them reuses the earlier values.
    /// </summary>
    internal class ReportCommandExecutor
    {
        /// <summary>
        /// The logger is taken from the entry assembly's repository and named by a resource string.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(Assembly.GetEntryAssembly(), Resources.ReportExecuter);

        private readonly ReportManagerComponent _component;
        private readonly ReportDocument _document;
        private readonly ReportServiceHelper _serviceHelper;
        /// <summary>
        /// Set only from the command options. It stays null until a call supplies one, and the as
        /// cast also leaves it null when the stored value is another type.
        /// </summary>
        private List<Parameter> _parameters;

        public ReportCommandExecutor(ReportManagerComponent component, ReportDocument document, DefaultSourceType sourceType = default(DefaultSourceType))
        {
            _component = component;
            _document = document;
            // The helper is built once, with the component's LanroTix value and the given source
            // type. Its MaxTake and CommandTimeout may be overwritten by each call.
            _serviceHelper = new ReportServiceHelper(document, _component.LanroTix, sourceType, true);
        }

        #region ExecuteCommand
        /// <summary>
        /// Failures while building, exporting or sending are caught and logged. Casts of option
        /// values happen outside any try, so an option of the wrong type, such as a string where an
        /// int is expected, throws InvalidCastException to the caller. A non-empty name replaces
        /// the document title in messages.
        /// </summary>
        public void ExecuteCommand(IDocument document, ExecutionMode executionMode, object parameters, string name = null)
        {
            // These defaults apply when a key is absent. With the defaults of Show and Pdf,
            // neither branch below runs.
            ReportCommandType commandType = ReportCommandType.Show;
            string outputPath = string.Empty;
            string fileName = string.Empty;
            string fromAddress = string.Empty;
            string fromAlias = string.Empty;
            string subject = string.Empty;
            string body = string.Empty;
            List<string> smtpSettings = null;
            Dictionary<string, string> recipients = new Dictionary<string, string>();
            ExportFileType exportFileType = ExportFileType.Pdf;

            // When parameters is not a dictionary, every default stays, so the command remains
            // Show and the method returns without doing any work.
            if (parameters is IDictionary<string, object>)
            {
                IDictionary<string, object> commandParameters = parameters as IDictionary<string, object>;

                if (commandParameters.ContainsKey(StringLookup.GetString(0)))
                {
                    _ = (string)commandParameters[StringLookup.GetString(0)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(24)))
                {
                    outputPath = (string)commandParameters[StringLookup.GetString(24)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(40)))
                {
                    fileName = (string)commandParameters[StringLookup.GetString(40)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(60)))
                {
                    // The stored value must be a boxed ExportFileType, because this is an unboxing
                    // cast.
                    exportFileType = (ExportFileType)commandParameters[StringLookup.GetString(60)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(80)))
                {
                    commandType = (ReportCommandType)commandParameters[StringLookup.GetString(80)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(106)))
                {
                    _parameters = commandParameters[StringLookup.GetString(106)] as List<Parameter>;
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(130)))
                {
                    // The limit stays on the shared helper, so it also applies to later calls that
                    // do not set it.
                    _serviceHelper.MaxTake = (int)commandParameters[StringLookup.GetString(130)];
                }

                if (commandParameters.ContainsKey(StringLookup.GetString(148)))
                {
                    _serviceHelper.CommandTimeout = (int)commandParameters[StringLookup.GetString(148)];
                }
            }

            if (commandType == ReportCommandType.SaveToFile)
            {
                // Both values are required, and empty strings count as missing.
                if (string.IsNullOrEmpty(outputPath) || string.IsNullOrEmpty(fileName))
                {
                    Log.ErrorFormat(Resources.MissingParameterExecutingReportCommand, commandType);
                    return;
                }

                try
                {
                    XtraReport report = _serviceHelper.PrepareXtraReportDocument(_parameters);
                    // CreateDocument builds the pages that the export calls below write out.
                    report.CreateDocument();

                    if (!Directory.Exists(outputPath))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(outputPath);
                    }

                    bool saved = true;
                    // The file name is used as given, and no extension is added for the format.
                    // For example, "C:\out" and "r.pdf" give "C:\out\r.pdf". A rooted fileName
                    // makes Path.Combine ignore outputPath.
                    switch (exportFileType)
                    {
                        case ExportFileType.Csv:
                            report.ExportToCsv(Path.Combine(outputPath, fileName));
                            break;
                        case ExportFileType.Html:
                            report.ExportToHtml(Path.Combine(outputPath, fileName));
                            break;
                        case ExportFileType.Xls:
                            report.ExportToXls(Path.Combine(outputPath, fileName));
                            break;
                        case ExportFileType.Pdf:
                            report.ExportToPdf(Path.Combine(outputPath, fileName));
                            break;
                        // For an enum value outside the four cases, no file is written and the
                        // success message is skipped.
                        default:
                            saved = false;
                            Log.ErrorFormat(Resources.MissingParameterExecutingReportCommand, commandType);
                            break;
                    }

                    if (saved)
                    {
                        string savedMessage = string.Format(StringLookup.GetString(452), Resources.ReportSaved, !string.IsNullOrEmpty(name) ? name : _document.Title);
                        Log.Info(savedMessage);
                    }
                }
                catch (Exception ex)
                {
                    string errorMessage = string.Format(Resources.ReportDataSavingError, ex.Message);
                    // In interactive mode the error also goes through ReportStatus before being
                    // logged here.
                    if (executionMode == ExecutionMode.Interactive)
                    {
                        ReportStatus(errorMessage, document, false);
                    }
                    Log.Error(errorMessage, ex);
                }
                return;
            }

            // Show and any other command type end here after the options have been read.
            if (commandType != ReportCommandType.SendByEmail)
            {
                return;
            }

            // This check always passes here, because a non-dictionary input leaves the command as
            // Show and has already returned.
            if (parameters is IDictionary<string, object>)
            {
                IDictionary<string, object> mailParameters = parameters as IDictionary<string, object>;

                if (mailParameters.ContainsKey(StringLookup.GetString(180)))
                {
                    smtpSettings = mailParameters[StringLookup.GetString(180)] as List<string>;
                }

                if (mailParameters.ContainsKey(StringLookup.GetString(208)))
                {
                    recipients = mailParameters[StringLookup.GetString(208)] as Dictionary<string, string>;
                }

                // The settings list must have exactly seven entries. Index 0 is the fallback
                // sender, 1 the host, 2 the port, 3 the SSL flag, 4 the credential flag, 5 the
                // user name and 6 the password. Recipients map display names to addresses, and a
                // present key holding another type becomes null and is rejected here.
                if (recipients == null || recipients.Count() == 0 || smtpSettings == null || smtpSettings.Count != 7)
                {
                    Log.ErrorFormat(Resources.MissingParameterExecutingReportCommand, commandType);
                    return;
                }

                if (mailParameters.ContainsKey(StringLookup.GetString(230)))
                {
                    // The sender from the options is used only when it is non-empty and matches
                    // the address pattern; otherwise smtpSettings[0] is used. If the key is
                    // absent, fromAddress stays empty and the check below decides.
                    fromAddress = !string.IsNullOrEmpty((string)mailParameters[StringLookup.GetString(230)]) && IsValidEmail((string)mailParameters[StringLookup.GetString(230)])
                        ? (string)mailParameters[StringLookup.GetString(230)]
                        : smtpSettings[0];
                }

                if (mailParameters.ContainsKey(StringLookup.GetString(242)))
                {
                    // An empty alias falls back to Resources.FromAlias. An absent key leaves the
                    // alias empty.
                    fromAlias = !string.IsNullOrEmpty((string)mailParameters[StringLookup.GetString(242)])
                        ? (string)mailParameters[StringLookup.GetString(242)]
                        : Resources.FromAlias;
                }

                if (mailParameters.ContainsKey(StringLookup.GetString(264)))
                {
                    subject = (string)mailParameters[StringLookup.GetString(264)];
                }

                if (mailParameters.ContainsKey(StringLookup.GetString(290)))
                {
                    body = (string)mailParameters[StringLookup.GetString(290)];
                }
            }

            // fileName comes from the first option block and names the attachment, so mailing also
            // needs it.
            if (!IsValidEmail(fromAddress) || string.IsNullOrEmpty(fileName))
            {
                Log.ErrorFormat(Resources.MissingParameterExecutingReportCommand, commandType);
                return;
            }

            try
            {
                XtraReport report = _serviceHelper.PrepareXtraReportDocument(_parameters);
                report.CreateDocument();

                // The stream has to stay open until Send has read the attachment. The using block
                // closes it only after sending.
                using (MemoryStream stream = new MemoryStream())
                {
                    MailMessage message = new MailMessage();
                    Attachment attachment;

                    switch (exportFileType)
                    {
                        case ExportFileType.Csv:
                            report.ExportToCsv(stream);
                            // The export leaves the position at the end, so without rewinding the
                            // attachment would read no bytes.
                            stream.Seek(0L, SeekOrigin.Begin);
                            // The third argument is the attachment's media type, taken from the
                            // string table.
                            attachment = new Attachment(stream, fileName, StringLookup.GetString(314));
                            break;
                        case ExportFileType.Html:
                            report.ExportToHtml(stream);
                            stream.Seek(0L, SeekOrigin.Begin);
                            attachment = new Attachment(stream, fileName, StringLookup.GetString(348));
                            break;
                        case ExportFileType.Xls:
                            report.ExportToXls(stream);
                            stream.Seek(0L, SeekOrigin.Begin);
                            attachment = new Attachment(stream, fileName, StringLookup.GetString(384));
                            break;
                        case ExportFileType.Pdf:
                            report.ExportToPdf(stream);
                            stream.Seek(0L, SeekOrigin.Begin);
                            attachment = new Attachment(stream, fileName, StringLookup.GetString(418));
                            break;
                        default:
                            // This return leaves the try without sending anything and without
                            // reporting status.
                            Log.ErrorFormat(Resources.MissingParameterExecutingReportCommand, commandType);
                            return;
                    }

                    message.Attachments.Add(attachment);
                    message.From = new MailAddress(fromAddress, fromAlias);

                    // Entries whose address fails the pattern are skipped silently. If every entry
                    // is skipped, the message has no recipients, and SmtpClient.Send throws
                    // InvalidOperationException, which the catch reports as a sending error.
                    foreach (string displayName in recipients.Keys)
                    {
                        if (IsValidEmail(recipients[displayName]))
                        {
                            message.To.Add(new MailAddress(recipients[displayName], displayName));
                        }
                    }

                    message.Subject = subject;
                    message.Body = body;

                    // The host comes from index 1 of the settings.
                    using (SmtpClient client = new SmtpClient(smtpSettings[1]))
                    {
                        // The port from index 2 is applied when SSL is off or a port is given. With
                        // SSL on and no port, the client keeps its default port. bool.Parse and
                        // int.Parse throw on text such as "yes" or "", and the catch below reports
                        // that as a sending error.
                        if (!bool.Parse(smtpSettings[3]) || int.Parse(smtpSettings[2]) > 0)
                        {
                            client.Port = int.Parse(smtpSettings[2]);
                        }
                        // SSL is set from index 3 whether or not the port was changed.
                        client.EnableSsl = bool.Parse(smtpSettings[3]);

                        // Explicit credentials are set only when index 4 parses as true and both
                        // the user name and password are non-empty. Otherwise the client keeps its
                        // default credential settings.
                        if (bool.Parse(smtpSettings[4]) && smtpSettings[5].Length > 0 && smtpSettings[6].Length > 0)
                        {
                            client.UseDefaultCredentials = false;
                            client.Credentials = new NetworkCredential(smtpSettings[5], smtpSettings[6]);
                        }

                        // Send is synchronous, so the success message below is produced only after
                        // the server accepted the message.
                        client.Send(message);

                        string sentMessage = string.Format(StringLookup.GetString(452), Resources.MessageSent, !string.IsNullOrEmpty(name) ? name : _document.Title);
                        if (executionMode == ExecutionMode.Interactive)
                        {
                            ReportStatus(sentMessage, document, true);
                        }
                        Log.Info(sentMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Export errors and SMTP errors in this branch share this one message format.
                string errorMessage = string.Format(Resources.ReportDataSendingError, ex.Message);
                if (executionMode == ExecutionMode.Interactive)
                {
                    ReportStatus(errorMessage, document, false);
                }
                Log.Error(errorMessage, ex);
            }
        }
        #endregion

        /// <summary>
        /// Routes a message to the log at Info level when isInformation is true and at Error level
        /// otherwise. The flag defaults to false.
        /// </summary>
        private void ReportStatus(string message, IDocument document, bool isInformation = false)
        {
            if (isInformation)
            {
                Log.Info(message);
            }
            else
            {
                Log.Error(message);
            }
        }

        /// <summary>
        /// The pattern is read from the string table and a new Regex is built on every call. A null
        /// address makes IsMatch throw ArgumentNullException.
        /// </summary>
        private bool IsValidEmail(string address)
        {
            Regex regex = new Regex(StringLookup.GetString(470));
            return regex.IsMatch(address);
        }
    }
}
