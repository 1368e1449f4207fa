using System;
using System.IO;
using System.Collections;

namespace ENG_Builder
{

    /// <summary>
    /// Static helpers for reading the config files, cutting '+'-delimited elements out of a config
    /// line and sending the notification mail.
    /// </summary>
    public class Tools
    {
        /** public Tools constructor */
        public Tools()
        {

        }

        /** load single entry configuration from config file 
        * @param fileName filename of file with data, the first
        *                 non commented line will be used as config for that feature
        * @param configLine out param with the content of the first non commented line
        *                                                   
        */
        public static bool loadSingleEntryConfigFile(string fileName, ref string configLine)
        {
            try
            {
                // Splitting on '\n' leaves a trailing '\r' on lines from CRLF files; it is trimmed
                // below, so a CRLF file gives the same line as the same file with LF ends.
                string[] lines = System.IO.File.ReadAllText(fileName).Split('\n');
                foreach (string line in lines)
                {
                    if (line.StartsWith("#") == false)
                    {
                        configLine = line.TrimEnd('\r');
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception:" + e.Message);
                return false;
            }
            return false;
        }

        /** load a collection of config entries from config file
        * @param fileName filename of file with data containing config entries
        * @param configLines out param wit a collection of none comment lines
        *                    of the file with the given filename                                                  
        */
        public static bool loadConfigCollectionFromConfigFile(string fileName, ref ArrayList configLines)
        {
            try
            {
                // Splitting on CRLF and LF with RemoveEmptyEntries drops blank lines and keeps no '\r',
                // so each entry is a real config line whichever line ends the file has.
                string[] lines = System.IO.File.ReadAllText(fileName).Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string line in lines)
                {
                    if (line.StartsWith("#") == false)
                    {
                        configLines.Add(line);
                    }
                }
                if (configLines.Count > 0)
                {
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception:" + e.Message);
                return false;
            }
            return false;
        }

        /** get element from a string with given parameters from plus sign 
        *  delimited string.
        * @param configLine string with data formatted as: data+element+data+...
        * @param elementIndex index of wanted element beginning with [1]                                                  
        * @param length wanted maximum length of element, negative for no limit
        * @param fillChar charachter to use to fill up element till maxlength
        * @param alignment 'R' to fill on the right, otherwise the element is filled on the left
        */
        public static string getElement(string configLine, int elementIndex,
                                        int length, char fillChar, char alignment)
        {
            // Any failure while locating the element, such as an index past the last '+' or a null
            // line, ends up here as an empty element, which is then padded like any other short
            // value.
            string elementText = "";

            try
            {
                int position = 0;
                // The walk counts '+' signs from the start of the line. Index 1 starts at position
                // 0, and so does any index of 0 or below, so both return the first element.
                int plusSignsToSkip = elementIndex - 1;
                if (elementIndex > 0)
                {
                    // When the index is past the last '+', Substring eventually throws and the
                    // catch below turns the result into an empty string.
                    while (plusSignsToSkip > 0)
                    {
                        if (configLine.Substring(position, 1).CompareTo("+") == 0)
                        {
                            position++;
                            plusSignsToSkip--;
                            if (plusSignsToSkip == 0)
                            {
                                break;
                            }
                        }
                        else
                        {
                            position++;
                        }
                    }
                }

                // The element runs to the next '+' or to the end of the line. Example: for
                // "AB+C+DE", index 2 gives "C" and index 3 gives "DE".
                if (configLine.IndexOf('+', position) >= 0)
                {
                    elementText = configLine.Substring(position, configLine.IndexOf('+', position) - position);
                }
                else
                {
                    elementText = configLine.Substring(position);
                }
            }
            catch
            {
                elementText = "";
            }

            // Elements that are too long are always cut to the given length. A negative length
            // disables both cutting and padding.
            if ((length >= 0) && (elementText.Length > length))
            {
                elementText = elementText.Substring(0, length);
            }
            else if ((length > 0) && (fillChar != '\0'))
            {
                // 'R' pads on the right and any other alignment pads on the left. Example:
                // ("AB+C", 2, 3, '0', 'R') gives "C00", and with 'L' it gives "00C".
                if (alignment != 'R')
                {
                    elementText = elementText.PadLeft(length, fillChar);
                }
                else
                {
                    elementText = elementText.PadRight(length, fillChar);
                }
            }

            return elementText;

        }

        /** send email with parameters */
        public static void sendEmail(string fromAddress,
                                      string toAddress,
                                      string server,
                                      string user,
                                      string passwd,
                                      string subject,
                                      string body)
        {

            // The MailAddress constructors throw for malformed addresses before the send try block
            // is reached. The caller catches that.
            System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress(fromAddress);
            System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress(toAddress);
            using System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(from, to);

            message.Subject = subject;
            message.Body = body;
            using System.Net.Mail.SmtpClient client = new System.Net.Mail.SmtpClient(server);
            // Credentials are always set, including when user and password are empty strings from
            // the /mail switch.
            client.Credentials = new System.Net.NetworkCredential(user, passwd);

            try
            {
                // Send failures are only printed to the console, so the caller cannot tell whether
                // the mail went out.
                client.Send(message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception  sending email: {0}", ex.ToString());
            }
        }

    }
}
