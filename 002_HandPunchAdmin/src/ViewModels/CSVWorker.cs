/*
 * Moves device users between CSV files and DeviceUserModel lists through the standard open and
 * save file dialogs. Both directions use the same six-column layout as HEADER, in ASCII. Import
 * checks the header, parses and validates each row, and stops the whole import at the first bad
 * row. Export writes one record per user and leaves the name column blank for users whose name is
 * not supported.
 */
using ElencySolutions.CsvHelper;
using HandPunchAdmin.Models;
using Microsoft.Win32;
using Galderex.Devices.RSI.Users;
using System;
using System.Collections.Generic;
using System.Text;

namespace HandPunchAdmin.ViewModels
{
    public static class CSVWorker
    {
        /// <summary>
        /// Column order matters: Import reads fields by position and Export writes them in this
        /// order.
        /// </summary>
        public const string HEADER = "User ID,Name,Access Level,Hand Template,Threshold,Time Zone";

        /// <summary>
        /// Returns an empty list if the dialog is cancelled. Any bad row throws, and rows already
        /// parsed are discarded along with it.
        /// </summary>
        public static DeviceUserModelList Import(bool isUserNameSupported)
        {
            DeviceUserModelList ret = new DeviceUserModelList();

            OpenFileDialog fileDialog = new OpenFileDialog
            {
                DefaultExt = "csv",
                Filter = "CSV Files (*.csv)|*.csv|All files (*.*)|*.*",
                FilterIndex = 1,
            };

            if (fileDialog.ShowDialog() == true)
            {

                // With Encoding.ASCII, any non-ASCII characters in the file are read as '?'.
                using (CsvReader reader = new CsvReader(fileDialog.OpenFile(), Encoding.ASCII))
                {
                    reader.HasHeaderRow = true;
                    reader.ReadNextRecord();

                    // The first six fields of the first record are joined with commas and compared
                    // exactly, so extra spaces or different letter case in the header reject the
                    // file.
                    string header = reader.Fields[0] + "," + reader.Fields[1] + "," + reader.Fields[2] + "," + reader.Fields[3] + "," + reader.Fields[4] + "," + reader.Fields[5];
                    if (!header.Equals(HEADER)) throw new ImportExportException("Invalid header.");

                    while (reader.ReadNextRecord())
                    {
                        DeviceUserModel newUser = new DeviceUserModel();
                        newUser.isUserNameSupported = isUserNameSupported;

                        long userID = 0;
                        if (!long.TryParse(reader.Fields[0], out userID)) throw new ImportExportException("Unable to parse User ID");

                        int accessLevel = 0;
                        if (!int.TryParse(reader.Fields[2], out accessLevel)) throw new ImportExportException("Invalid Access Level value");

                        int threshold = 0;
                        if (!int.TryParse(reader.Fields[4], out threshold)) throw new ImportExportException("Invalid Threshold value");

                        int timeZone = 0;
                        if (!int.TryParse(reader.Fields[5], out timeZone)) throw new ImportExportException("Invalid Time Zone value");

                        try
                        {
                            // Assigning the template can throw for malformed text; that error is
                            // rethrown as an import error.
                            newUser.Template = reader.Fields[3];
                        }
                        catch
                        {
                            throw new ImportExportException("Invalid Template value");
                        }

                        newUser.ID = userID;

                        string name = reader.Fields[1].Trim();
                        // Names are trimmed and cut to 16 characters, so "  Alexander Hamilton Jr
                        // " becomes "Alexander Hamilt".
                        if (name.Length > 16) name = name.Substring(0, 16);
                        newUser.Name = name;

                        newUser.Privilege = accessLevel;
                        newUser.Threshold = threshold;
                        newUser.TimeZone = timeZone;

                        if (newUser.Validate())
                        {
                            ret.Add(newUser);
                        }
                        else
                        {
                            // A row that fails the model's own validation throws a plain
                            // Exception, not an ImportExportException, so callers that catch only
                            // the import type will not catch it.
                            throw new Exception("Some values are incorrect.");
                        }
                    }
                }
            }

            return ret;

        }

        public static void Export(DeviceUserModelList users)
        {
            // An empty list is rejected before any dialog is shown.
            if (users == null || users.Count == 0) throw new ImportExportException("There are no users to export");

            SaveFileDialog saveFile = new SaveFileDialog
            {
                DefaultExt = "csv",
                Filter = "CSV Files (*.csv)|*.csv|All files (*.*)|*.*",
                FilterIndex = 1,
            };

            if (saveFile.ShowDialog() == true)
            {
                CsvFile all = new CsvFile();
                all.Headers.AddRange(HEADER.Split(','));
                foreach (DeviceUserModel user in users)
                {
                    CsvRecord record = new CsvRecord();
                    record.Fields.Add(user.ID.ToString());
                    if (user.isUserNameSupported)
                    {
                        // Names are written only for users whose isUserNameSupported flag is set,
                        // so a file exported that way re-imports with empty names.
                        record.Fields.Add(user.Name);
                    }
                    else
                    {
                        record.Fields.Add(string.Empty);
                    }                   
                    record.Fields.Add(user.Privilege.ToString());
                    record.Fields.Add(user.Template);
                    record.Fields.Add(user.Threshold.ToString());
                    record.Fields.Add(user.TimeZone.ToString());

                    all.Records.Add(record);
                }

                using (CsvWriter writer = new CsvWriter())
                {
                    // Output is encoded as ASCII, so non-ASCII characters in names are written as
                    // '?'.
                    writer.WriteCsv(all, saveFile.OpenFile(), Encoding.ASCII);
                }
            }
        }
    }
}
