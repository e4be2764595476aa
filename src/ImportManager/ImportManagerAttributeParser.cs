/*
 * Reads and writes small XML strings that hold FTP connection settings, a server fingerprint and a
 * schedule, so that each can be kept in one text attribute. Each Add or Set method loads the given
 * XML, or starts a new document with the expected root when the input is empty. It then updates or
 * creates the child elements and returns the whole document as a string. Each Get method reads the
 * same element paths back. Parse and lookup failures are swallowed, so callers get empty strings,
 * empty lists or the unchanged input instead of exceptions.
 */
using System.Xml;
using MelveVo.Plugin.Feed.AutomaticUpdates.Core;

namespace MelveVo.Plugin.Feed.AutomaticUpdates.ImportManager;

/// <summary>
/// The methods are virtual and keep no state between calls, so one instance can handle any number
/// of attribute strings.
/// </summary>
public class ImportManagerAttributeParser : IImportManagerAttributeParser
{
    public ImportManagerAttributeParser()
    {

    }


    /// <summary>
    /// Writes all six FTP values under the FTPInformation root and keeps any other children already
    /// there, such as a stored fingerprint. Inputs are trimmed, and null or blank ones become empty
    /// strings. Any exception makes the method return an empty string rather than the original
    /// attributes. This includes malformed XML and a root with another name, where the lookup finds
    /// nothing and the next call on it throws.
    /// </summary>
    public virtual string AddFTPSettings(string attributes, string protocol, string hostname, string port, string username, string password, bool passivemode)
    {
        string result = string.Empty;

        try
        {
            protocol = string.IsNullOrWhiteSpace(protocol) ? "" : protocol.Trim();
            hostname = string.IsNullOrWhiteSpace(hostname) ? "" : hostname.Trim();
            port = string.IsNullOrWhiteSpace(port) ? "" : port.Trim();
            username = string.IsNullOrWhiteSpace(username) ? "" : username.Trim();
            password = string.IsNullOrWhiteSpace(password) ? "" : password.Trim();

            var doc = new XmlDocument();

            if (string.IsNullOrEmpty(attributes))
            {
                XmlElement rootElemLoc = doc.CreateElement("FTPInformation");
                doc.AppendChild(rootElemLoc);
            }
            else
            {
                doc.LoadXml(attributes);
            }

            XmlElement rootElem = (XmlElement)doc.SelectSingleNode("FTPInformation");

            //protocol (FTP,FTPS,SFTP)
            XmlElement ftpProtocolElem = (XmlElement)rootElem.SelectSingleNode("FTPProtocol") ?? doc.CreateElement("FTPProtocol");
            ftpProtocolElem.InnerText = protocol;
            // AppendChild on an element already in the document moves it to the end instead of
            // adding a second copy. So an existing element is reused and only reordered, while a
            // new one is attached here.
            rootElem.AppendChild(ftpProtocolElem);
            //hostname
            XmlElement ftpHostnameElem = (XmlElement)rootElem.SelectSingleNode("FTPHostname") ?? doc.CreateElement("FTPHostname");
            ftpHostnameElem.InnerText = hostname;
            rootElem.AppendChild(ftpHostnameElem);
            //port
            XmlElement ftpPortElem = (XmlElement)rootElem.SelectSingleNode("FTPPort") ?? doc.CreateElement("FTPPort");
            ftpPortElem.InnerText = port;
            rootElem.AppendChild(ftpPortElem);
            //username
            XmlElement ftpUsernameElem = (XmlElement)rootElem.SelectSingleNode("FTPUsername") ?? doc.CreateElement("FTPUsername");
            ftpUsernameElem.InnerText = username;
            rootElem.AppendChild(ftpUsernameElem);
            //password
            XmlElement ftpPasswordElem = (XmlElement)rootElem.SelectSingleNode("FTPPassword") ?? doc.CreateElement("FTPPassword");
            ftpPasswordElem.InnerText = password;
            rootElem.AppendChild(ftpPasswordElem);
            //passive mode (False/True)
            XmlElement ftpPassiveModeElem = (XmlElement)rootElem.SelectSingleNode("FTPPassiveMode") ?? doc.CreateElement("FTPPassiveMode");
            // bool.ToString writes "True" or "False", which bool.TryParse in GetFTPSettings reads
            // back to the same value.
            ftpPassiveModeElem.InnerText = passivemode.ToString();
            rootElem.AppendChild(ftpPassiveModeElem);

            result = doc.OuterXml;
        }
        catch (Exception) { }

        return result;
    }

    /// <summary>
    /// Outputs start as empty strings and false. A blank input, unparseable XML or a missing
    /// element therefore leaves the matching value at its default. Elements are found by absolute
    /// path from the FTPInformation root, and their text is returned without trimming.
    /// </summary>
    public virtual void GetFTPSettings(string attributes, out string protocol, out string hostname, out string port, out string username, out string password, out bool passivemode)
    {
        protocol = string.Empty;
        hostname = string.Empty;
        port = string.Empty;
        username = string.Empty;
        password = string.Empty;
        passivemode = false;


        if (string.IsNullOrWhiteSpace(attributes))
        {
            return;
        }

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(attributes);

            XmlElement ftpProtocolElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPProtocol");
            XmlElement ftpHostnameElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPHostname");
            XmlElement ftpPortElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPPort");
            XmlElement ftpUsernameElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPUsername");
            XmlElement ftpPasswordElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPPassword");
            XmlElement ftpPassiveModeElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPPassiveMode");


            if (ftpProtocolElem != null)
            {
                protocol = ftpProtocolElem.InnerText;
            }

            if (ftpHostnameElem != null)
            {
                hostname = ftpHostnameElem.InnerText;
            }

            if (ftpPortElem != null)
            {
                port = ftpPortElem.InnerText;
            }

            if (ftpUsernameElem != null)
            {
                username = ftpUsernameElem.InnerText;
            }

            if (ftpPasswordElem != null)
            {
                password = ftpPasswordElem.InnerText;
            }


            if (ftpPassiveModeElem != null)
            {
                // TryParse ignores case, so "true" and "TRUE" also count as true. Any other text,
                // including an empty element, leaves passive mode off.
                if (!bool.TryParse(ftpPassiveModeElem.InnerText, out passivemode))
                    passivemode = false;
            }

        }
        catch (Exception) { }
    }

    /// <summary>
    /// Returns the stored fingerprint text. It returns an empty string when the input is blank,
    /// cannot be parsed or has no FTPServerFingerprint element under the FTPInformation root.
    /// </summary>
    public virtual string GetFTPServerFingerprint(string attributes)
    {
        if (string.IsNullOrWhiteSpace(attributes))
        {
            return string.Empty;
        }

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(attributes);
            XmlElement servFingerprintElem = (XmlElement)xmlDoc.SelectSingleNode("FTPInformation/FTPServerFingerprint");
            if (servFingerprintElem != null)
            {
                return servFingerprintElem.InnerText;
            }

        }
        catch (Exception)
        {

        }

        return string.Empty;
    }

    /// <summary>
    /// Stores the trimmed fingerprint under FTPInformation, creates the element only when it is
    /// missing and leaves every other child in place. A blank fingerprint is stored as an empty
    /// element. Unlike AddFTPSettings, XML that fails to load or has another root returns the input
    /// unchanged, not an empty string.
    /// </summary>
    public virtual string SetFTPServerFingerprint(string attributes, string fingerprint)
    {
        fingerprint = string.IsNullOrWhiteSpace(fingerprint) ? "" : fingerprint.Trim();

        try
        {
            var doc = new XmlDocument();

            if (string.IsNullOrEmpty(attributes))
            {
                XmlElement rootElemLoc = doc.CreateElement("FTPInformation");
                doc.AppendChild(rootElemLoc);
            }
            else
            {
                doc.LoadXml(attributes);
            }

            XmlElement rootElem = (XmlElement)doc.SelectSingleNode("FTPInformation");

            if (rootElem == null)
            {
                return attributes;
            }

            XmlElement servFingerprintElem = (XmlElement)rootElem.SelectSingleNode("FTPServerFingerprint");
            if (servFingerprintElem == null)
            {
                servFingerprintElem = doc.CreateElement("FTPServerFingerprint");
                rootElem.AppendChild(servFingerprintElem);
            }

            servFingerprintElem.InnerText = fingerprint;

            return doc.OuterXml;

        }
        catch (Exception) { }

        return attributes;
    }


    //*************************************************
    public virtual string AddSheduleSettings(string attributes, List<string> dayweeks, List<string> times)
    {
        // Stores both lists as semicolon-joined text under FestPlanSettings, so ["A","B"] becomes
        // "A;B". An empty list stores an empty element. A null list makes string.Join throw, and
        // the catch turns that into an empty string result. Any other children of the root are
        // kept.
        string result = string.Empty;

        try
        {
            var doc = new XmlDocument();

            if (string.IsNullOrEmpty(attributes))
            {
                XmlElement rootElemLoc = doc.CreateElement("FestPlanSettings");
                doc.AppendChild(rootElemLoc);
            }
            else
            {
                doc.LoadXml(attributes);
            }

            XmlElement rootElem = (XmlElement)doc.SelectSingleNode("FestPlanSettings");

            //dayweek
            XmlElement dayweeksElem = (XmlElement)rootElem.SelectSingleNode("FestPlanDayWeeks") ?? doc.CreateElement("FestPlanDayWeeks");
            dayweeksElem.InnerText = string.Join(";", dayweeks);
            rootElem.AppendChild(dayweeksElem);
            //time
            XmlElement timesElem = (XmlElement)rootElem.SelectSingleNode("FestPlanTimes") ?? doc.CreateElement("FestPlanTimes");
            timesElem.InnerText = string.Join(";", times);
            rootElem.AppendChild(timesElem);


            result = doc.OuterXml;
        }
        catch (Exception) { }

        return result;
    }

    /// <summary>
    /// Reverses AddSheduleSettings by splitting each element's text on semicolons and dropping
    /// empty pieces, so "A;;B;" gives ["A","B"]. Both lists start empty. They stay empty for blank
    /// input, bad XML, a missing element or blank element text, and values are not trimmed.
    /// </summary>
    public virtual void GetSheduleSettings(string attributes, out List<string> dayweeks, out List<string> times)
    {
        dayweeks = new List<string>();
        times = new List<string>();

        if (string.IsNullOrWhiteSpace(attributes))
        {
            return;
        }

        try
        {
            var xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(attributes);

            XmlElement dayweeksElem = (XmlElement)xmlDoc.SelectSingleNode("FestPlanSettings/FestPlanDayWeeks");
            XmlElement timesElem = (XmlElement)xmlDoc.SelectSingleNode("FestPlanSettings/FestPlanTimes");


            if ((dayweeksElem != null) && !string.IsNullOrWhiteSpace(dayweeksElem.InnerText))
            {
                dayweeks = dayweeksElem.InnerText.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            if ((timesElem != null) && !string.IsNullOrWhiteSpace(timesElem.InnerText))
            {
                times = timesElem.InnerText.Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

        }
        catch (Exception) { }
    }
}
