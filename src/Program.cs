/*
 * Builds one abstract text file for the files in a working folder, then renames those files to
 * match it. Main first reads the command-line switches. It loads one '+'-delimited line from each
 * of five config files and a list of lines from a sixth, and stops with exit code -1 if any of
 * them is missing or if info was requested. It then collects UNB, UNH, MID, SDE, RDE, one EFC per
 * source file, TOT, UNT and UNZ segments in resultData, using Tools.getElement to cut and pad the
 * config fields. It writes them as the "001" file and moves each source file to a numbered name
 * with the same base. Every exit after parsing goes through sendEmailIfWanted, which sends mail
 * only when a valid /MAIL switch was given.
 */
using System;
using System.IO;
using System.Collections;

namespace ENG_Builder
{
    /// <summary>
    /// Keeps all state in static fields that parsing sets and building reads, so the parse loop in
    /// Main must finish before any segment is built.
    /// </summary>
    class Program
    { // start class Program

        #region Definitions

        // definitions of product infos
        static string productVersion = "1.01";
        /// <summary>
        /// Printed for /I; it uses productVersion, as noParamText does, so both show the same
        /// version.
        /// </summary>
        static string productInfo = "\n" +
                                    "ENG-Builder v " + productVersion + " (c) 2010 by J. Doe" + "\n" +
                                    "(jdoe )[at]( mail.example)" + "\n" + "\n" +
                                    "Released under GPL v2 or later" + "\n" +
                                    "Try /h for more help. ";
        /// <summary>
        /// Printed for /H; it lists the switches that must all be present and valid before anything
        /// is built.
        /// </summary>
        static string productHelp = "ENG-Builder is a scriptable tool to create an Abstract" + "\n" +
                                    "file defined in the VDA4951/2 standard." + "\n" + "\n" +
                                    "The data needed to do this task is defined in several mandatory config files." + "\n" +
                                    "Check the official VDA documentation if you are not so common with this document." + "\n" +
                                    "Additional informations could be found in the SRS located in the documentation folder." + "\n" + "\n" +
                                    "Mandatory config files are defined be this command line swtiches:" + "\n" +
                                    "/WD:Full_Path_To_Current_Working_Directory (containing files for transmission)" + "\n" +
                                    "/UNB:Full_Path_To_UNB_Config_file " + "\n" +
                                    "/UNH:Full_Path_To_UNH_Config_file " + "\n" +
                                    "/MID:Full_Path_To_MID_Config_file " + "\n" +
                                    "/SDE:Full_Path_To_SDE_Config_file " + "\n" +
                                    "/RDE:Full_Path_To_RDE_Config_file " + "\n" +
                                    "/EFC:Full_Path_To_EFC_Config_file " + "\n" + "\n" +
                                    "The included config files contain sample data and a layout description !" + "\n";
        /// <summary>
        /// Printed only when there are no arguments at all, after which Main returns at once.
        /// </summary>
        static string noParamText = "\n" + "ENG-Builder v" + productVersion + " (c) 2010 J. Doe" + "\n" + "\n" +
                                    "Try /i for info";

        // definitions of parameters
        static bool wdFolderValid = false;
        /// <summary>
        /// Each flag is set by its own switch and, together with wdFolderValid, must be true before
        /// any output is built; a switch given twice keeps the result of the last one.
        /// </summary>
        static bool paramUnbValid = false;
        static bool paramUnhValid = false;
        static bool paramMidValid = false;
        static bool paramSdeValid = false;
        static bool paramRdeValid = false;
        static bool paramEfcValid = false;

        /// <summary>
        /// Collects every non-comment line of the EFC config. Element 1 of each line is either a
        /// file extension to match or "*" for the fallback entry. Repeated /EFC switches append to
        /// this same list.
        /// </summary>
        static ArrayList alParamsEfc = new ArrayList();

        /// <summary>
        /// Each of these holds the first non-comment line of its config file, a '+'-delimited
        /// string that Tools.getElement reads by 1-based element index.
        /// </summary>
        static string wdFolder;
        static string paramUnb;
        static string paramUnh;
        static string paramMid;
        static string paramSde;
        static string paramRde;

        // definitions of mail parameters
        static bool sendEmail = false;
        /// <summary>
        /// Filled only from a /MAIL switch with exactly seven '~'-separated fields; until then they
        /// stay empty and sendEmail stays false.
        /// </summary>
        static string emailFrom = "";
        static string emailTo = "";
        static string emailSubject = "";
        static string emailServer = "";
        static string emailBody = "";
        static string emailUser = "";
        static string emailPasswd = "";

        // definitions of show parameters
        static bool showInfo = false;

        // definitions of internal data
        static DateTime startDate = DateTime.Now;
        /// <summary>
        /// Set from startDate once parsing has succeeded: the date as yyMMdd and the time as HHmm.
        /// Both appear in UNB and in MID.
        /// </summary>
        static string documentDate = "";
        static string documentTime = "";
        /// <summary>
        /// Used as the reference in UNB, UNH, UNT and UNZ, so all four carry the same value.
        /// </summary>
        static string dataExchangeReference = "";
        /// <summary>
        /// Twelve digits in yyMMddHHmmss form; it starts the first MID field and every output file
        /// name.
        /// </summary>
        static string documentNumber = "";
        /// <summary>
        /// Always the result of getElement with length 5, so it is exactly five characters: cut if
        /// longer, padded on the right with spaces if shorter.
        /// </summary>
        static string documentReceiver = "";
        /// <summary>
        /// Keeps the order returned by Directory.GetFiles; a file's index decides both its EFC
        /// number and its new name suffix.
        /// </summary>
        static string[] sourceFiles;
        /// <summary>
        /// Holds the segments in output order; they are joined with no separator, and each one
        /// already ends with a quote.
        /// </summary>
        static ArrayList resultData = new ArrayList();
        #endregion

        #region Main section

        /** main section of program */
        public static void Main(string[] args)
        {

            // test if there are some command line parameters 
            if (args.Length == 0)
            {
                // Returns before any switch is parsed, so the exit code stays at its default of
                // zero and no mail is considered.
                Console.WriteLine(noParamText);
                return;
            }

            #region Handle parameters

            // check parameters
            foreach (string param in args)
            {
                // param is /i for info
                if (param.ToUpper().CompareTo("/I") == 0)
                {
                    // Info and help only set showInfo and parsing goes on. The later check then
                    // stops before building, with exit code -1, even if every other switch is
                    // valid.
                    Console.WriteLine(productInfo);
                    showInfo = true;
                }

                // param is /h for help
                if (param.ToUpper().CompareTo("/H") == 0)
                {
                    Console.WriteLine(productHelp);
                    showInfo = true;
                }

                // param is /wd:workingfolders
                if ((param.ToUpper().StartsWith("/WD:")))
                {
                    // Everything after the four-character "/WD:" prefix is the path. Only the copy
                    // used for the prefix test is upper-cased, so the path keeps its original
                    // case.
                    wdFolder = param.Substring(4, param.Length - 4);
                    if (Directory.Exists(wdFolder))
                    {
                        // Only the existence of the directory is checked here; its contents are
                        // read only once building starts.
                        wdFolderValid = true;
                    }
                    else
                    {
                        Console.WriteLine("Working directory not valid !\n");
                    }
                }

                // param is /unb: for UNB parameters
                if ((param.ToUpper().StartsWith("/UNB:")))
                {
                    // loadSingleEntryConfigFile takes the first line that does not start with '#',
                    // even a blank one, and trims a trailing carriage return. It returns false
                    // when the file cannot be read.
                    paramUnbValid = Tools.loadSingleEntryConfigFile(param.Substring(5, param.Length - 5), ref paramUnb);
                    if (paramUnbValid == false)
                    {
                        Console.WriteLine("Error reading UNB configuration !\n");
                    }
                }

                // param is /unh: for UNH parameters
                if ((param.ToUpper().StartsWith("/UNH:")))
                {
                    paramUnhValid = Tools.loadSingleEntryConfigFile(param.Substring(5, param.Length - 5), ref paramUnh);
                    if (paramUnhValid == false)
                    {
                        Console.WriteLine("Error reading UNH configuration !\n");
                    }
                }

                // param is /mid: for MID parameters
                if ((param.ToUpper().StartsWith("/MID:")))
                {
                    paramMidValid = Tools.loadSingleEntryConfigFile(param.Substring(5, param.Length - 5), ref paramMid);
                    if (paramMidValid == false)
                    {
                        Console.WriteLine("Error reading MID configuration !\n");
                    }
                }

                // param is /sde: for SDE parameters
                if ((param.ToUpper().StartsWith("/SDE:")))
                {
                    paramSdeValid = Tools.loadSingleEntryConfigFile(param.Substring(5, param.Length - 5), ref paramSde);
                    if (paramSdeValid == false)
                    {
                        Console.WriteLine("Error reading SDE configuration !\n");
                    }
                }

                // param is /rde: for RDE parameters
                if ((param.ToUpper().StartsWith("/RDE:")))
                {
                    paramRdeValid = Tools.loadSingleEntryConfigFile(param.Substring(5, param.Length - 5), ref paramRde);
                    if (paramRdeValid == false)
                    {
                        Console.WriteLine("Error reading RDE configuration !\n");
                    }
                }

                // param is /efc: for EFC parameters
                if ((param.ToUpper().StartsWith("/EFC:")))
                {
                    // loadConfigCollectionFromConfigFile reports success only when the list holds
                    // at least one line after loading; blank lines are dropped.
                    paramEfcValid = Tools.loadConfigCollectionFromConfigFile(param.Substring(5, param.Length - 5), ref alParamsEfc);
                    if (paramEfcValid == false)
                    {
                        Console.WriteLine("Error reading EFC configuration !\n");
                    }
                }

                // param is /mail: for email parameters
                if ((param.ToUpper().StartsWith("/MAIL:")))
                {
                    // handle parameters in the form of
                    // Server~User~Password~From~To~Subject~Body
                    string[] mailFields = param.Substring(6).Split('~');
                    // Any other field count leaves mail off without a message, so a '~' inside a
                    // field makes the whole switch ignored. For example
                    // "srv~u~p~a@x~b@y~Subj~Body" splits into seven fields.
                    if ((mailFields != null) && (mailFields.Length == 7))
                    {
                        try
                        {
                            emailServer = mailFields[0];
                            emailUser = mailFields[1];
                            emailPasswd = mailFields[2];
                            emailFrom = mailFields[3];
                            emailTo = mailFields[4];
                            // Double quotes are stripped from the subject and body only; the other
                            // five fields are used as given.
                            emailSubject = mailFields[5].Replace("\"", "");
                            emailBody = mailFields[6].Replace("\"", "");
                            sendEmail = true;
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("Error in email parameters (supressing email notification) !\n" + e.Message);
                        }
                    }
                }

            }

            #endregion

            // if show info has been requestet or some params are invalid show info
            if ((showInfo == true) || (paramUnbValid == false) || (paramUnhValid == false) || 
                (paramMidValid == false) || (paramSdeValid == false) || (paramRdeValid == false) ||
                (paramEfcValid == false) || (wdFolderValid == false))
            {
                // This message is suppressed when /I or /H was given, because those switches alone
                // also lead into this branch.
                if (wdFolderValid == false)
                {
                    if (showInfo == false)
                    {
                        Console.WriteLine("No working directory defined!");
                    }
                }
                // The error mail is also sent here when a valid /MAIL switch was given, even if
                // only /I or /H caused the stop.
                Environment.ExitCode = -1;
                sendEmailIfWanted(true);
                return;
            }

            #region Create Transmission


            // Any exception from listing files or building segments goes to the catch below with
            // exit code -1, before anything is written. GetFiles lists only the files directly in
            // the working folder, not those in subfolders.
            try
            {
                // get a list of all available source files
                sourceFiles = Directory.GetFiles(wdFolder);

                // check if there are x files for transmission
                if (sourceFiles.Length < 1)
                {
                    // With no source files there is nothing to describe, so nothing is written or
                    // moved.
                    Console.WriteLine("No source files found !");
                    Environment.ExitCode = -1;
                    sendEmailIfWanted(true);
                    return;
                }

                // All four stamps come from startDate, which the static initialiser takes once, so
                // they describe one instant. The reference ends in FFFF, which drops trailing zero
                // digits of the fraction of a second. It is therefore 10 to 14 characters long: a
                // fraction of .5000 adds one digit, and a whole second adds none.
                documentDate = startDate.ToString("yyMMdd");
                documentTime = startDate.ToString("HHmm");
                dataExchangeReference = startDate.ToString("yyMMddHHmmFFFF");
                documentNumber = startDate.ToString("yyMMddHHmmss");


                // create UNB segement
                string sResult = "UNB+" +
                                 Tools.getElement(paramUnb, 1, 4, ' ', 'R') + ":" +
                                 Tools.getElement(paramUnb, 2, 1, '0', 'R') + "+" +
                                 Tools.getElement(paramUnb, 3, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 4, 4, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 5, 14, '\0', '\0') + "+" +
                                 Tools.getElement(paramUnb, 6, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 7, 4, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 8, 14, '\0', '\0') + "+" +
                                 documentDate + ":" + documentTime + "+" + 
                                 dataExchangeReference + "+" +
                                 Tools.getElement(paramUnb, 9, 14, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 10, 2, ' ', 'L') + "+" +
                                 Tools.getElement(paramUnb, 11, 14, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnb, 12, 1, ' ', 'L') + "+" +
                                 Tools.getElement(paramUnb, 13, 1, '0', 'L') + "+" +
                                 Tools.getElement(paramUnb, 14, 35, '\0', '\0') + "+" +
                                 Tools.getElement(paramUnb, 15, 1, ' ', 'L') + "'";
                // Each getElement call takes the numbered element of paramUnb and cuts it to the
                // given length. A non-zero fill pads short values, on the right for 'R' and on the
                // left otherwise. For example, element 1 "AB" with length 4, ' ' and 'R' becomes
                // "AB  ". An empty element 2 with fill '0' becomes "0", and element 10 "5" with '
                // ' and 'L' becomes " 5". Fields with fill '\0' are only cut, so an empty one
                // leaves two delimiters side by side.
                resultData.Add(sResult);

                // create UNH segment
                sResult = "UNH+" + dataExchangeReference + "+" +
                                 Tools.getElement(paramUnh, 1, 6, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnh, 2, 3, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnh, 3, 3, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnh, 4, 2, '\0', '\0') + ":" +
                                 Tools.getElement(paramUnh, 5, 6, '\0', '\0') +
                          "+1:C'";
                // The UNH reference repeats dataExchangeReference, and the "+1:C" ending is fixed
                // rather than read from config.
                resultData.Add(sResult);

                // create MID segment
                documentReceiver = Tools.getElement(paramMid, 1, 5, ' ', 'R');
                // documentNumber and the five-character receiver are joined with no delimiter, so
                // the first MID field is 17 characters. For example, receiver "AB" gives the
                // twelve digits followed by "AB   ".
                sResult = "MID+" + documentNumber + documentReceiver +
                          "+" + documentDate + ":" + documentTime +
                          "+" + Tools.getElement(paramMid, 2, 35, '\0', '\0') +
                          "'";
                resultData.Add(sResult);

                // create SDE segment
                sResult = "SDE+" +
                                 Tools.getElement(paramSde, 1, 20, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 2, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 3, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 4, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 5, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 6, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 7, 17, '\0', '\0') + "+" +
                                 Tools.getElement(paramSde, 8, 2, ' ', '\0') + "+" +
                                 Tools.getElement(paramSde, 9, 35, '\0', '\0') + "+" +
                                 Tools.getElement(paramSde, 10, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 11, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 12, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 13, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 14, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 15, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 16, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 17, 70, '\0', '\0') + "+" +
                                 Tools.getElement(paramSde, 18, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 19, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 20, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 21, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 22, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 23, 17, '\0', '\0') + "+" +
                                 Tools.getElement(paramSde, 24, 2, ' ', '\0') + "+" +
                                 Tools.getElement(paramSde, 25, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 26, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 27, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 28, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 29, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 30, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 31, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramSde, 32, 70, '\0', '\0') +
                          "'"; 
                // SDE fields 8 and 24 use a space fill with alignment '\0', which is not 'R', so
                // they pad on the left: "1" becomes " 1". Elements beyond the end of the config
                // line raise an exception inside getElement and come back empty, so a short line
                // still yields all 32 positions.
                resultData.Add(sResult);

                // create RDE segment
                sResult = "RDE+" +
                                 Tools.getElement(paramRde, 1, 20, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 2, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 3, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 4, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 5, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 6, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 7, 17, '\0', '\0') + "+" +
                                 Tools.getElement(paramRde, 8, 2, ' ', '\0') + "+" +
                                 Tools.getElement(paramRde, 9, 35, '\0', '\0') + "+" +
                                 Tools.getElement(paramRde, 10, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 11, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 12, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 13, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 14, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 15, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 16, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 17, 70, '\0', '\0') + "+" +
                                 Tools.getElement(paramRde, 18, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 19, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 20, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 21, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 22, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 23, 17, '\0', '\0') + "+" +
                                 Tools.getElement(paramRde, 24, 2, ' ', '\0') + "+" +
                                 Tools.getElement(paramRde, 25, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 26, 35, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 27, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 28, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 29, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 30, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 31, 17, '\0', '\0') + ":" +
                                 Tools.getElement(paramRde, 32, 70, '\0', '\0') +
                          "'";
                // RDE uses the same 32-element layout as SDE, read from paramRde instead.
                resultData.Add(sResult);

                // Search for specialized EFC element
                // EFC segments can be defined with an asterisk as wildcard,
                // that means every type of file will be put in this EFC if
                // there seems to be no other.
                // The file extension will be used to find out
                // what EFC to be used 
                string defaultEfc = "";
                // If several lines have "*" as element 1, the last one becomes the default; with
                // none, defaultEfc stays empty.
                foreach (string line in alParamsEfc)
                {
                    // A length of -1 turns off both cutting and padding, so the whole first
                    // element is compared.
                    if (Tools.getElement(line, 1, -1, '\0',  '\0').CompareTo("*") == 0)
                    {
                        defaultEfc = line;
                    }
                }

                // create EFC segements
                for (int i = 0; i < sourceFiles.Length; i++)
                {
                    // cut filename 
                    string fileName = sourceFiles[i];
                    // Only the name after the last directory separator is kept, so the stored name has no
                    // folder part.
                    string efcContentFile = fileName.Substring(fileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                    string extension = "";
                    // The extension is taken only when the last dot comes after the first
                    // character. So "a.tar.gz" gives "gz", while ".profile" and "README" give an
                    // empty extension.
                    if (efcContentFile.LastIndexOf(".") > 0)
                    {
                        extension = efcContentFile.Substring(efcContentFile.LastIndexOf(".") + 1);
                    }

                    // Names are cut to 105 characters, which is exactly what the three
                    // 35-character parts below can hold.
                    if (efcContentFile.Length > 105)
                    {
                        efcContentFile = efcContentFile.Substring(0, 105);
                    }
                    string[] efcContent = new string[3];
                    efcContent[0] = "";
                    efcContent[1] = "";
                    efcContent[2] = "";
                    // An 80-character name splits into parts of 35, 35 and 10 characters. A
                    // 50-character name gives 35 and 15, with an empty third part. A name of 35 or
                    // fewer characters stays whole in the first part.
                    if (efcContentFile.Length > 35)
                    {
                        efcContent[0] = efcContentFile.Substring(0, 35);
                        if (efcContentFile.Length > 35)
                        {
                            if (efcContentFile.Length > 70)
                            {
                                efcContent[1] = efcContentFile.Substring(35, 35);
                            }
                            else
                            {
                                efcContent[1] = efcContentFile.Substring(35);
                            }
                        }
                        if (efcContentFile.Length > 70)
                        {
                            efcContent[2] = efcContentFile.Substring(70);
                        }
                    }
                    else
                    {
                        efcContent[0] = efcContentFile;
                    }

                    string efcEntry = "";
                    // Element 1 must match the extension exactly, so case matters ("PDF" does not
                    // match "pdf"). The loop does not stop at a match, so the last matching line
                    // wins.
                    foreach (string line in alParamsEfc)
                    {
                        if (Tools.getElement(line, 1, -1, '\0', '\0').CompareTo(extension) == 0)
                        {
                            efcEntry = line;
                        }
                    }

                    // With no match the "*" line is used. If that is empty too, every getElement
                    // call below returns an empty string, and the EFC carries only the name parts
                    // and delimiters.
                    if (efcEntry.Length == 0)
                    {
                        efcEntry = defaultEfc;
                    }

                    // The number is i+2, the same suffix the file gets when it is moved. With
                    // three files the EFCs are 002, 003 and 004, and 001 stays free for the
                    // abstract itself.
                    sResult = "EFC+" +
                              String.Format("{0:000}",i+2)  + ":" +
                              efcContent[0] + ":" + efcContent[1] + ":" + efcContent[2] + "+" +
                              Tools.getElement(efcEntry, 2, 3, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 3, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 4, 10, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 5, 3, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 6, 35, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 7, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 8, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 9, 35, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 10, 3, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 11, 35, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 12, 35, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 13, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 14, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 15, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 16, 35, '\0', '\0') + ":" +
                              Tools.getElement(efcEntry, 17, 35, '\0', '\0') + "+" +
                              Tools.getElement(efcEntry, 18, 35, '\0', '\0') +
                          "'";
                    resultData.Add(sResult);
                }

                // The piece count includes the abstract file, so 3 source files give "000004".
                // create TOT segment
                sResult = "TOT+" + String.Format("{0:000000}", sourceFiles.Length + 1) + ":PCE'";
                // TOT counts the source files plus the abstract, the same figure that ends the
                // base file name.
                resultData.Add(sResult);

                // create UNT segment
                sResult = "UNT+" + String.Format("{0:000000}", sourceFiles.Length + 6) + ":" +
                          dataExchangeReference + "'";
                // The count covers the segments from UNH through UNT inclusive: UNH, MID, SDE,
                // RDE, one EFC per file, TOT and UNT. So three files give 3 + 6 = 9, written
                // "000009".
                resultData.Add(sResult);

                // create UNZ segment
                sResult = "UNZ+" + String.Format("{0:000000}", 1) + ":" +
                          dataExchangeReference + "'";
                // UNZ counts the one UNH message built here and repeats the same reference.
                resultData.Add(sResult);
            }
            catch (Exception e)
            {
                // resultData may hold only some segments at this point, but nothing has been
                // written, so the working folder is unchanged.
                Console.WriteLine("Error:" + e.Message);
                Environment.ExitCode = -1;
                sendEmailIfWanted(true);
                return;
            }
            #endregion

            #region Copy files to recieving folder
            // create the file content
            string writeData = "";
            // Segments are joined directly; each already ends with a quote, so the file holds them
            // in order with no line breaks.
            foreach (string segment in resultData)
            {
                writeData += segment;
            }

            // create the filename
            string baseFileName = "ENG" + documentNumber;
            if (documentReceiver.Length > 5)
            {
                baseFileName = baseFileName + documentReceiver.Substring(0, 5);
            }
            else
            {
                baseFileName = baseFileName + documentReceiver.PadRight(5, 'x');
            }
            // The count equals the TOT piece count. With three files it is "004", so the abstract
            // gets the name base + "001" and the sources get base + "002" through base + "004".
            // The "000" format pads but never cuts, so more than 998 files would add a fourth
            // digit.
            baseFileName = baseFileName + String.Format("{0:000}", sourceFiles.Length + 1);

            // write documents
            try
            {
                // The abstract is written before any source file is moved, so a failed write
                // leaves every source file untouched. WriteAllText replaces an existing file of
                // the same name.
                System.IO.File.WriteAllText(wdFolder + Path.DirectorySeparatorChar + baseFileName + "001", writeData);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception:" + e.Message);
                Environment.ExitCode = -1;
                sendEmailIfWanted(true);
                return;
            }

            // move source files
            try
            {
                for (int i = 0; i < sourceFiles.Length; i++)
                {
                    // The new name ends in i+2, the same number as the file's EFC, so this loop
                    // must keep the order of sourceFiles. File.Move throws if the target name
                    // already exists, which leads to the catch below.
                    File.Move(sourceFiles[i], wdFolder + Path.DirectorySeparatorChar + baseFileName + String.Format("{0:000}", i + 2));
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception renaming source files:" + e.Message);
                Environment.ExitCode = -1;
                try
                {
                    // Only the abstract is removed; files moved before the failure keep their new
                    // names. Any error while deleting is ignored so that the error mail is still
                    // attempted.
                    File.Delete(wdFolder + Path.DirectorySeparatorChar + baseFileName + "001");
                }
                catch { /* be quiet */ }
                sendEmailIfWanted(true);
                return;
            }

            Console.WriteLine("Everything went fine so far, renamed " + sourceFiles.Length + " file(s) and added abstract !");

            // The success mail uses the subject and body given in the /MAIL switch.
            sendEmailIfWanted(false);

            // Pauses only when a debugger is attached, so the console stays open there; normal
            // runs exit straight away.
            if (System.Diagnostics.Debugger.IsAttached)
            {
                Console.Write("Press any key to continue . . . ");
                Console.ReadKey(true);
            }
            #endregion
        }
        #endregion


        /** little helper method to send an email */
        private static void sendEmailIfWanted(bool errorOccured)
        {
            // Does nothing unless a valid /MAIL switch set sendEmail. On error it replaces the
            // configured subject and body with a fixed error text. Every exception, such as an
            // address that MailAddress cannot parse, is swallowed, so a mail problem never changes
            // the exit code set by the caller.
            try
            {
                if (sendEmail == true)
                {
                    if (errorOccured == false)
                    {
                        Tools.sendEmail(emailFrom, emailTo, emailServer, emailUser, emailPasswd, emailSubject, emailBody);
                    }
                    else
                    {
                        Tools.sendEmail(emailFrom, emailTo, emailServer, emailUser, emailPasswd, "**Error while creating ENG data**", "An error occured while creating the EDI data.\nPlease check the logs !");
                    }
                }
            }
            catch { /* be quiet */ }
        }
    

    } // end class Program

} // end namespace ENG_Builder
