using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using BrareMex.Outlook.AddIn.Tools;

namespace BrareMex.Outlook.AddIn.Dialogs
{
    /// <summary>
    /// Enthält die übergebenen Parameter eines Verbindungsdialogs.
    /// </summary>
    public class ResultParameter
    {
        /// <summary>
        /// Aktuelle Verlaufsanzeige: Nummer der Statusmeldung.
        /// </summary>
        public int Progress;

        /// <summary>
        /// Aktuelle Verlaufsanzeige: Textr einer Statusmeldung.
        /// </summary>
        public string Information;

        /// <summary>
        /// Liste mit OMVoiceConnectionLoginMessage-Objekten, die Informationen über Anmelde- und Abmelderesultate der
        /// einzelnen Verbindungen enthällt.
        /// </summary>
        public OMVoiceConnectionLoginMessage Login;

        /// <summary>
        /// Liste mit den Resultaten des Speichervorgangs.
        /// </summary>
        public OMConnectionSetUserVoicePropData SaveResponse;

        /// <summary>
        /// Resultat einer Ermittlung von Anwendervariablen.
        /// </summary>
        public OMConnectionUserVoiceProperties VoiceProperties;
    }

    /// <summary>
    /// Enthält die übergebenen Parameter eines Verbindungsdialogs.
    /// </summary>
    public class LoginParameter
    {
        /// <summary>
        /// Der Hostname des Servers (FQDN oder IP oder BaseURI).
        /// </summary>
        public string Server;

        /// <summary>
        /// PortStr im String-Format.
        /// </summary>
        public string Port;

        /// <summary>
        /// Dieser String enthälter den users Name am Server.
        /// </summary>
        public string Username;

        /// <summary>
        /// Dieser String enthälter das users Passwort am Server.
        /// </summary>
        public string Password;

        public string Connector;

        public OMConnectionSetUserVoiceProperties Properties;
    }

    /// <summary>
    /// Ein LogItem contains a Log item for the ProgressDialog.
    /// </summary>
    public class LogItem : ListViewItem
    {
        /// <summary>
        /// Die Methode initialisiert eine LogItem-Instanz.
        /// </summary>
        /// <param name="logtype">Der Typ des Log-Eintrags.</param>
        /// <param name="message">Die Message, die protokolliert werden soll.</param>
        public LogItem(OMLogType logtype, string message)
        {
            LogType = logtype;
            SubItems.Add(message);
            m_timestamp = DateTime.Now;
        }

        /// <summary>
        /// Die Methode initialisiert eine LogItem-Instanz.
        /// </summary>
        /// <param name="logtype">Der Typ des Log-Eintrags.</param>
        /// <param name="message">Die Message, die protokolliert werden soll.</param>
        /// <param name="additionalinfo">Allfällige Zusatzinformationen (z.B. Stack-Trace), die angezeigt werden sollen.</param>
        public LogItem(OMLogType logtype, string message, string additionalinfo)
        {
            LogType = logtype;
            SubItems.Add(message);
            AdditionalInfo = additionalinfo;
            m_timestamp = DateTime.Now;
        }

        /// <summary>
        /// Kann eine "sprechende Meldung" sein für einen Expert-User (für den Server-Admin mit Log)
        /// </summary>
        public string AdditionalInfo = "";

        #region Properties
        /// <summary>
        /// Die Funktion gibt die Resultat-Spalte als Log-Meldungstyp-Symbol zurück.
        /// </summary>
        public OMLogType LogType
        {
            get
            {
                return (OMLogType) ImageIndex;
            }
            set
            {
                ImageIndex = (int) value;
                switch (value)
                {
                    case OMLogType.LogTypeInformation:
                        Text = OM.GetLocalString("ids_information");
                        break;
                    case OMLogType.LogTypeWarning:
                        Text = OM.GetLocalString("ids_warning");
                        break;
                    case OMLogType.LogTypeError:
                        Text = OM.GetLocalString("ids_error");
                        break;
                    case OMLogType.LogTypeSuccess:
                        Text = OM.GetLocalString("ids_success");
                        break;
                    default:
                        Text = OM.GetLocalString("ids_information");
                        break;
                }
            }
        }

        /// <summary>
        /// Der Zeitpunkt des LogItems.
        /// </summary>
        public DateTime TimeStamp
        {
            get
            {
                return m_timestamp;
            }
        }
        #endregion
        #region Variables
        /// <summary>
        /// Zeitstempel
        /// </summary>
        private DateTime m_timestamp;
        #endregion
    }

}
