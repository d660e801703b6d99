/*
 * Moves directory and grid data between the application and files, mostly through a hidden Excel
 * instance driven by COM interop. Export and ExportToCSV write lists of objects by reflecting over
 * named properties, and ExportToPDF renders a DataGridView through HTML into a PDF. ImportUsers
 * and ImportGroups read the first worksheet row by row, create or update users, contacts and
 * groups, and write any per-row errors back into the sheet with a colour and a Messages column.
 * All of them use GetFile to choose a path and OpenFile to show the result, and the Excel paths
 * end with ReleaseObject so the COM references are freed. Progress goes out through the
 * ProcessItem event.
 */
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Reflection;
using System.Data;
using System.Diagnostics;
using System.Windows.Forms;
using System.Collections.Generic;
using System.DirectoryServices;
using Microsoft.Office.Interop.Excel;
using System.Runtime.InteropServices;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.html.simpleparser;

namespace Data
{

/// <summary>
/// Static helper with shared state: the Cancel flag and the ProcessItem subscriber list are common
/// to every caller, so only one export or import should run at a time.
/// </summary>
public static class sExcel
{
/// <summary>
/// Stop request read only by Export, between list items; Export sets it back to false when it
/// finishes, so a request left over from an earlier run does not stop the next one.
/// </summary>
public static bool Cancel = false;

#region Event and Delegate for processing items
/// <summary>
/// Backing delegate for ProcessItem, kept separate so the class can test it for null and invoke it
/// directly.
/// </summary>
static dStatus ProcessItemHandler;
/// <summary>
/// Raised with a string: a row's first value or name while work runs, then a completion text such
/// as "Export Complete".
/// </summary>
public static event dStatus ProcessItem
	{
	add {ProcessItemHandler += value;}
	remove {ProcessItemHandler -= value;}
	}
#endregion

/// <summary>
/// Writes one header row from the columns array and one row per list item, reading each column as a
/// property of T by that name; returns "" on success or on a cancelled dialog, otherwise the error
/// text.
/// </summary>
public static string Export<T>(List<T> list, string[] columns, string title)
    {
    _Application objApplication = null;
    _Workbook objWorkBook = null;
    _Worksheet objWorkSheet = null;
    Range objCelda = null;
    Style style = null;
    string status = "";
    string file = "";

    try
        {
        // Returning from inside the try still runs the finally block, where Quit on the still-null
        // application throws and is swallowed; OpenFile and the Cancel reset are not reached on
        // that path.
        file = GetFile(false, "Excel Files (*.xls;*.xlsx;)|*.xls;*.xlsx;|All Files (*.*)|*.*", "xlsx");
        if (sCore.Empty(file)) return "";
        
        // Excel is started through its Application class, and the instance stays hidden. If Excel
        // is not installed this throws, and the error is reported by the catch below.
        objApplication = new Microsoft.Office.Interop.Excel.Application();
        // Suppresses Excel prompts so SaveAs can overwrite an existing file without a dialog.
        objApplication.DisplayAlerts = false;
        // A new workbook has no styles added by this code yet, so adding "HeaderStyle" below does
        // not clash with an existing name.
        objWorkBook = objApplication.Workbooks.Add(Type.Missing);
        objWorkSheet = (_Worksheet)objWorkBook.ActiveSheet;
        objWorkSheet.Name = title;

        // Header style
        style = objWorkSheet.Application.ActiveWorkbook.Styles.Add("HeaderStyle", Missing.Value);
        style.Font.Bold = true;
        style.HorizontalAlignment = XlHAlign.xlHAlignCenter; 

        // Write the header
        int i;
        // Excel cells are 1-based, so array index i goes to column i + 1; columns[0] lands in
        // column A.
        for(i = 0; i < columns.GetLength(0); i++)
            {
            objCelda = objWorkSheet.Cells[1, (i + 1)];
            objCelda.set_Value(Missing.Value, columns[i]);
            objCelda.Style = style;
            }

        // Data starts on row 2 because row 1 holds the headers.
        int j = 2;
        PropertyInfo pi;
        object val;
        foreach(T item in list)
            {
            // Cancel is checked once per item, so the row being written when it is set is still
            // written in full.
            if (Cancel) break;
            for(i = 0; i < columns.GetLength(0); i++)
                {
                // A failure in one cell, such as a column name that is not a property of T, leaves
                // that cell blank and the loop goes on to the next cell.
                try
                    {
                    // GetProperty matches the name case-sensitively; an unmatched name gives null,
                    // and the next line then throws into the empty catch.
                    pi = typeof(T).GetProperty(columns[i]);
                    val = pi.GetValue(item, null);
                    objWorkSheet.Cells[j, (i + 1)] = val;
                    // Reports progress once per item using the first column's value; a null value
                    // throws here after the cell is already written, and that throw is swallowed
                    // too.
                    if (i == 0 && ProcessItemHandler != null) ProcessItemHandler(val.ToString());
                    }
                catch {}
                }
            j++;
            }

        // AutoFit runs after all rows are written so the widths fit the longest value in each
        // column.
        objCelda = objWorkSheet.Columns;
        objCelda.AutoFit();
        // Saves in the format of the workbook's default save setting; the extension picked in the
        // dialog does not change the format argument.
        objWorkBook.SaveAs(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, XlSaveAsAccessMode.xlNoChange,  Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        objWorkBook.Close(false, Missing.Value, Missing.Value);

        if (ProcessItemHandler != null) ProcessItemHandler("Export Complete");
        }
    catch( Exception e )
        {
        // The full exception text, stack included, is both shown and returned.
        status = "Error during Export:  " + e.ToString();
        MessageBox.Show(status);
        }
    finally
        {
        // Quit is wrapped because objApplication is null when the failure came before Excel
        // started.
        try { objApplication.DisplayAlerts = false; objApplication.Quit(); } catch {}
        // Every COM wrapper used here is released, then a collection runs, so the hidden EXCEL
        // process can exit.
        ReleaseObject(new object[] { style, objCelda, objWorkSheet, objWorkBook, objApplication });
        }

        // OpenFile does nothing when the file was never saved, so after an error no workbook
        // opens.
        OpenFile(file);
        Cancel = false;
        return status;
    } //Export()

//Import Headers into User Array
static readonly Dictionary<string, string> UsersHeader = new Dictionary<string, string>
    {
    {"Name", "name"},
    {"OU", "OU"},
    {"WindowsId", "sAMAccountName"},
    {"FirstName", "givenName"},
    {"Initials", "initials"},
    {"LastName", "sn"},
    {"DisplayName", "displayName"},
    {"Title", "title"},
    {"Department", "department"},
    {"Company", "company" },
    {"Manager", "manager"},
    {"EmployeeId", "employeeID"},
    {"OfficePhone", "telephoneNumber"},
    {"MobilePhone", "mobile"},
    {"IPPhone", "ipPhone"},
    {"HomePhone", "homePhone"},
    {"Fax", "facsimileTelephoneNumber"},
    {"Pager", "pager"},
    {"Email", "mail"},
    {"WWWHomePage", "wWWHomePage"},
    {"StreetAddress", "streetAddress"},
    {"POBox", "postOfficeBox"},
    {"City", "l" },
    {"State", "st"},
    {"PostalCode", "postalCode"},
    {"CountryCode", "countryCode"},
    {"OfficeName", "physicalDeliveryOfficeName"},
    {"AccountExpires", "accountExpires" },
    {"HomeDrive", "homeDrive" },
    {"HomeDirectory", "homeDirectory" },
    {"ProfilePath", "profilePath" },
    {"ScriptPath", "scriptPath" },
    {"Info", "info"},
    };

//Import Headers into Contact Array
public static readonly Dictionary<string, string> ContactsHeader = new Dictionary<string, string>
    {
    {"Name", "name"},
    {"OU", "OU"},
    {"FirstName", "givenName"},
    {"Initials", "initials"},
    {"LastName", "sn"},
    {"DisplayName", "displayName"},
    {"Title", "title"},
    {"Department", "department"},
    {"Company", "company" },
    {"Manager", "manager"},
    {"EmployeeId", "employeeID"},
    {"OfficePhone", "telephoneNumber"},
    {"MobilePhone", "mobile"},
    {"IPPhone", "ipPhone"},
    {"HomePhone", "homePhone"},
    {"Fax", "facsimileTelephoneNumber"},
    {"Pager", "pager"},
    {"Email", "mail"},
    {"WWWHomePage", "wWWHomePage"},
    {"StreetAddress", "streetAddress"},
    {"POBox", "postOfficeBox"},
    {"City", "l" },
    {"State", "st"},
    {"PostalCode", "postalCode"},
    {"CountryCode", "countryCode"},
    {"OfficeName", "physicalDeliveryOfficeName"},
    {"Info", "info"},
    };

// Validate Header
public static readonly List<string> ContactHeader = new List<string>
    {
    "Name",
    "OU",
    "FirstName",
    "LastName",
    "Initials",
    "DisplayName",
    "Title",
    "Department",
    "Company",
    "Manager",
    "EmployeeId",
    "OfficePhone",
    "MobilePhone",
    "IPPhone",
    "HomePhone",
    "Fax",
    "Pager",
    "Email",
    "WWWHomePage",
    "OfficeName",
    "StreetAddress",
    "POBox",
    "City",
    "State",
    "PostalCode",
    "Country",
    "CountryCode",
    "Created",
    "Updated",
    "Info",
    };

// Validate Header
public static readonly List<string> AccountHeader = new List<string>
    {
    "Name",
    "OU",
    "WindowsId",
    "FirstName",
    "LastName",
    "Initials",
    "DisplayName",
    "Title",
    "Department",
    "Company",
    "Manager",
    "IsEnabled",
    "LastLogon",
    "PasswordExpires",
    "AccountExpires",
    "IsLockedOut",
    "HomeDrive",
    "HomeDirectory",
    "ProfilePath",
    "ScriptPath",
    "Created",
    "Updated",
    };

// Validate Header
public static readonly List<string> OUHeader = new List<string>
    {
    "Name",
    "Description",
    "OU1",
    "Children",
    "Created",
    "Updated",
    "DistinguishedName",
    };

/// <summary>
/// Reads the first sheet, with row 1 as headers and one user or contact per later row. It creates
/// records when IsNew is set and otherwise updates existing ones, then saves the workbook with
/// coloured rows and a Messages column. The workbook opens afterwards only if errors were found.
/// </summary>
public static void ImportUsers(Domain domain, string ServerName, bool IsNew = false, bool IsUser = true)
    {
    string file = GetFile(true, "Excel Files (*.xls;*.xlsx;)|*.xls;*.xlsx;|All Files (*.*)|*.*", "xlsx");
    // GetFile returns null when the dialog is cancelled, which ends the import before Excel is
    // started.
    if (file == null) return;

    _Application objApplication = null;
    _Worksheet objWorkSheet = null;
    _Workbook objWorkBook = null;
    Range objCelda = null;
    Range ObjRow = null;
    Style ErrorStyle1 = null;
    Style ErrorStyle2 = null;
    string Error = "";
    bool Errors = false;

    try
        {
        // Excel stays hidden; the finally block always quits it and releases every wrapper,
        // including on the early returns below.
        objApplication = new Microsoft.Office.Interop.Excel.Application();
        objWorkBook = objApplication.Workbooks.Open(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
            Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        objWorkSheet = (_Worksheet)(objWorkBook.Sheets[1]);
        // UsedRange bounds both loops: its column count sets which header cells are scanned and
        // its row count sets the last row imported.
        ObjRow = objWorkSheet.UsedRange;

        // Styles.Add throws when a workbook from an earlier import already holds these names; the
        // catch then reuses the existing styles.
        try
            {
            ErrorStyle1 = objWorkBook.Styles.Add("ErrorStyle1");
            ErrorStyle2 = objWorkBook.Styles.Add("ErrorStyle2");
            }
        catch
            {
            ErrorStyle1 = objWorkBook.Styles["ErrorStyle1"];
            ErrorStyle2 = objWorkBook.Styles["ErrorStyle2"];
            }

        // Yellow marks bad or duplicate values and light blue marks missing required data,
        // matching the closing message box.
        ErrorStyle1.Interior.Color = ColorTranslator.ToOle(Color.Yellow);
        ErrorStyle2.Interior.Color = ColorTranslator.ToOle(Color.LightBlue);

        int Name = 0;
        int OU = 0;
        int Manager = 0;
        int AccountName = 0;
        int Country = 0;
        int Messages = 0;

        // Column positions below are 1-based; 0 means the header was not found.
        int ColCount = ObjRow.Columns.Count;

        for (int i = 1; i <= ColCount; i++)
            {
            // These key headers are matched in any case, so "name", "Name" and "NAME" all set
            // Name.
            switch (CellHandler(objWorkSheet, 1, i).ToLower())
                {
                case "manager":
                    Manager = i;
                    break;
                case "name":
                    Name = i;
                    break;
                case "ou":
                    OU = i;
                    break;
                case "windowsid":
                    AccountName = i;
                    break;
                case "country":
                    Country = i;
                    break;
                case "messages":
                    Messages = i;
                    break;
                }
            }

        // Name is required to be present in the first row
        if (Name == 0)
            {
            // Name is the only column required for both new and existing records.
            MessageBox.Show("A worksheet column with a header title of 'Name' was not found - Cannot import");
            return;
            }

        // If a New User or Contact is being imported above their OU and/or SAMAccountName must be present and filled in
        if (OU == 0)
            {
            // OU is required only for new records; for updates a missing OU column means records
            // are found by name alone.
            if (IsNew)
                {
                MessageBox.Show("A worksheet column with a header title of 'OU' was not found - Cannot Import");
                return;
                }
            }

        // If a New User or Contact is being imported above their Windows Name must be present and filled in
        if (AccountName == 0)
            {
            if (IsNew)
                {
                // WindowsId (the sAMAccountName) is needed only for new users; contacts have none.
                if (IsUser)
                    {
                    MessageBox.Show("A worksheet column with a header title of 'WindowsId' was not found - Cannot Import");
                    return;
                    }
                }
            }

        // Messages (error messages column) may not be in the spreadsheet, so add it
        if (Messages == 0)
            {
            // Appends Messages one column past the used range and widens ColCount to include it,
            // so the row ranges below cover the message cell; with 10 used columns, Messages
            // becomes column 11.
            Messages = ColCount = ObjRow.Columns.Count + 1;
            objCelda = objWorkSheet.Cells[1, ColCount]  as Range;
            objCelda.Font.Bold = true;
            // The 60-space padding makes AutoFit leave the column wide enough for the messages.
            objCelda.Value2 = "Messages".PadRight(60);
            }

        //Import all the users in the speadsheet
        for (int i = 2; i <= ObjRow.Rows.Count; i++)
            {
            // CellHandler trims the text and returns "" for empty or unreadable cells.
            string name = CellHandler(objWorkSheet, i, Name);
            string ou = OU == 0 ? "" : CellHandler(objWorkSheet, i, OU);
            string sAM = AccountName == 0 ? "" : CellHandler(objWorkSheet, i, AccountName);
            string manager = Manager == 0 ? "" : CellHandler(objWorkSheet, i, Manager);
            if (Messages > 0) CellHandler(objWorkSheet, i, Manager);
        
            // Turns the OU cell into a full distinguished name; see CreateDNforOU for the accepted
            // forms.
            string ldap = CreateDNforOU(ServerName, ou);

            if (ProcessItemHandler != null) ProcessItemHandler(name);

            // Clears formats across the whole row, Messages included, so colours from an earlier
            // import of the same workbook do not carry over.
            objCelda = objWorkSheet.Range[objWorkSheet.Cells[i, 1], objWorkSheet.Cells[i, ColCount]];
            objCelda.ClearFormats();

            // // Validate name and IsNew - Also IsUser to check SAMAccountName
            if(!sLDAP.ValidateName(name) || (IsNew && sCore.Empty(ou) || (IsNew && IsUser && sCore.Empty(sAM))))
                {
                // Blue marks missing or invalid required data; the row gets no further processing
                // because the branches below are skipped.
                objCelda.Style = ErrorStyle2;
                objWorkSheet.Cells[i, Messages] = "Invalid Name";
                Errors = true;
                }
            // IS A USER
            else if (IsUser)
                {
                cUserInfo user;
                // Each user row either creates a new account or loads an existing one, and then
                // both follow the same field-copy and save steps.
                if (IsNew)
                    {
                    user = new cUserInfo(ServerName);
                    // New creates the directory object under the row's OU; on success the user is
                    // added to the local table now and inserted again after the save below.
                    Error = user.New(ldap, name, sAM);

                    if (sCore.Empty(Error))
                        tUsers.Insert(domain, user);
                    else
                        {
                        objCelda.Style = ErrorStyle1;
                        objWorkSheet.Cells[i, Messages] = "Cannot Add User - Invalid or Duplicate Name, OU and/or Windows ID";
                        Errors = true;
                        continue;
                        }

                    // The new account is enabled and given the domain's default password,
                    // decrypted from its stored form.
                    user.AccountIsDisabled = false;
                    Error = user.ChangePassword(sEncryption.Decrypt(domain.DefaultPassword), true, false);
                    // A password failure marks the row, but processing goes on, so the other
                    // fields are still copied and saved.
                    if (!sCore.Empty(Error))
                        {
                        objCelda.Style = ErrorStyle1;
                        objWorkSheet.Cells[i, Messages] = "Invalid Default Password";
                        Errors = true;
                        }
                    }
                // If Existing User - get the user's Info
                else
                    {
                    // An existing user is found by CN directly under the row's OU container, so
                    // the Name cell must equal the CN. Without an OU column the user is found by
                    // name anywhere in the directory.
                    string sPath = "CN=" + name + "," + ldap;
                    user = OU == 0 ? new cUserInfo(ServerName) : new cUserInfo(ServerName, sPath);
                    if (OU == 0) user.Populate(name);

                    // If Existing User Info was not found continue and log error message
                    if (user.Entry == null)
                        {
                        objCelda.Style = ErrorStyle1;
                        objWorkSheet.Cells[i, Messages] = "User Not Found - Cannot Update";
                        Errors = true;
                        continue;
                        }
                    }

                // Copies every column whose header text is an exact, case-sensitive key in
                // UsersHeader into the cUserInfo property named by that key's value; a header such
                // as "firstname" is ignored, and a mapped name with no such property is skipped by
                // the null check.
                string PropName;
                PropertyInfo Prop;
                string value;
                int iValue;
                DateTime? dtValue;
                // Prepare for All information in each cell with a propery and if property is filled transfer to the cUserInfo instance fields, if not then ignore
                for (int k = 1; k <= ColCount; k++)
                    {
                    // If the field (Cell) is an tUserInfo field then set it
                    if (UsersHeader.TryGetValue(CellHandler(objWorkSheet, 1, k), out PropName))
                        {
                        // Set Property from UserInfo Class Fields
                        Prop = typeof(cUserInfo).GetProperty(PropName);
                        if (Prop != null)
                            {
                            try
                                {
                                // Only string, int and nullable DateTime properties are filled;
                                // columns mapped to any other type are left alone.
                                if (Prop.PropertyType == typeof(string))
                                    {
                                    value = CellHandler(objWorkSheet, i, k);
                                    // Blank string cells are skipped, so an empty cell never
                                    // clears a value the directory already holds.
                                    if (!sCore.Empty(value)) Prop.SetValue(user, value);
                                    }
                                else if (Prop.PropertyType == typeof(int))
                                    {
                                    // Int and date properties are always set, so a blank cell
                                    // writes 0 or null over any existing value.
                                    iValue = CellHandlerInt(objWorkSheet, i, k);
                                    Prop.SetValue(user, iValue);
                                    }
                                else if (Prop.PropertyType == typeof(DateTime?))
                                    {
                                    dtValue = CellHandlerDT(objWorkSheet, i, k);
                                    Prop.SetValue(user, dtValue);
                                    }
                                }
                            catch(Exception ex)
                                {
                                (objWorkSheet.Cells[i, k] as Range).Style = ErrorStyle1;
                                // The failing cell is marked yellow and the message names the
                                // target property; later messages on the same row overwrite
                                // earlier ones in the single Messages cell.
                                objWorkSheet.Cells[i, Messages] = PropName + " has invalid value type:  " + ex.Message;
                                Errors = true;
                                }
                            }
                        }
                    } //for()

                // The home folder is handled only when both drive and directory are given, so a
                // drive letter alone is never applied.
                if (!sCore.Empty(user.homeDrive) && !sCore.Empty(user.homeDirectory))
                    {
                    string val;
                    // CreateDirectory takes the account name and the domain and returns the final
                    // path through val and an error text as its result.
                    Error = sCore.CreateDirectory(user.homeDirectory, domain, user.sAMAccountName, out val);
                    if (!sCore.Empty(Error))
                        {
                        objWorkSheet.Cells[i, Messages] = "Invalid Home Directory Path " + Error;
                        }

                    user.homeDirectory = val.ToLower();
                    // Only the first two characters of the trimmed drive are kept, in upper case,
                    // and a lone letter gets its colon; for example " h:\" and "h" become "H:".
                    user.homeDrive = (user.homeDrive.Trim() + ":").Substring(0,2).ToUpper();
                    }

                // The profile folder is handled the same way, but needs no drive.
                if (!sCore.Empty(user.profilePath))
                    {
                    string val;
                    Error = sCore.CreateDirectory(user.profilePath, domain, user.sAMAccountName, out val);
                    if (!sCore.Empty(Error))
                        {
                        objWorkSheet.Cells[i, Messages] = "Invalid Profile Path " + Error;
                        }

                    // A null path from CreateDirectory becomes "" here instead of throwing.
                    user.profilePath = (val ?? "").ToLower();
                    }

                // If user manager name is there look up manager and get DN
                if (!sCore.Empty(manager))
                    {
                    // The manager cell holds a name, which Populate resolves to a directory entry
                    // so its distinguished name can be stored.
                    cUserInfo managerUser = new cUserInfo(ServerName);
                    Error = managerUser.Populate(manager);
                    if (!sCore.Empty(Error))
                        {
                        Errors = true;
                        objWorkSheet.Cells[i, Messages] = "Invalid Manager ";
                        }

                    user.manager = managerUser.distinguishedName;
                    }

                // Country is a column of names, not a mapped property; tCountries.Get turns a name
                // into its numeric code, and 0 or less counts as not found.
                if (Country > 0)
                    {
                    string countryName = CellHandler(objWorkSheet, i, Country);
                    int countryCode = tCountries.Get(countryName);
                    if (countryCode > 0) user.countryCode = countryCode;
                    else
                        {
                        objWorkSheet.Cells[i, Messages] = "Invalid Country Name";
                        }
                    }

                // Save all the fields for the user to the LDAP object
                Error = user.Save(false);
                // Save writes the collected fields; its false argument is passed through as given.
                if (!sCore.Empty(Error))
                    {
                    objCelda.Style = ErrorStyle1;
                    objWorkSheet.Cells[i, Messages] = Error;
                    Errors = true;
                    }
                else
                    {
                    // Change OU if specified and it is different from its current OU
                    if (OU > 0 && !user.ou.Equals(ldap, StringComparison.InvariantCultureIgnoreCase))
                        {
                        // The move happens only after a successful save, and only when the OU
                        // column exists and the current OU differs, compared case-insensitively,
                        // from the row's DN.
                        Error = user.ChangeOU(ldap);
                        if (!sCore.Empty(Error))
                            {
                            objCelda.Style = ErrorStyle1;
                            objWorkSheet.Cells[i, Messages] = Error;
                            Errors = true;
                            }
                        }

                    // The local table is updated only when the save succeeded.
                    tUsers.Insert(domain, user);
                    }
                }
            // Contacts
            else
                {
                // Contacts follow the user flow but have no account name, password or home
                // folders.
                cContactInfo user;
                if (IsNew)
                    {
                    user = new cContactInfo(ServerName);
                    // New takes the container DN, the "CN=" prefix, the name and the "contact"
                    // object class.
                    Error = user.New(ldap, "CN=", name, "contact");
                    if (sCore.Empty(Error))
                        tContacts.Insert(domain, user);
                    }
                // If Existing User - get the user's Info
                else
                    {
                    // The contact path is built from the raw OU text rather than from
                    // CreateDNforOU, so for updates the OU cell must already be in RDN form, such
                    // as "OU=Sales". Without an OU column the contact is found by name.
                    string sPath = "CN=" + name + "," + ou + "," + cDN.GetDCFromDNS(ServerName);
                    user = OU == 0 ? new cContactInfo(ServerName) : new cContactInfo(ServerName, sPath);
                    if (OU == 0) user.Populate(name);

                    // When the lookup finds no entry, the error text carries the path that was
                    // tried so the sheet shows where it looked.
                    Error = user.Entry == null ? sPath + " not found" : ""; 
                    }

                // Write Error to Spreadsheet if invalid Contact
                if (!sCore.Empty(Error))
                    {
                    objCelda.Style = ErrorStyle1;
                    objWorkSheet.Cells[i, Messages] = Error;
                    Errors = true;
                    }
                else
                    {
                    // Works like the user mapping but with ContactsHeader, handling only string
                    // and int properties, and any failure marks both the cell and the whole row
                    // yellow.
                    string PropName = "";
                    PropertyInfo Prop;
                    for (int k = 1; k <= ColCount; k++)
                        {
                        try
                            {
                            if (ContactsHeader.TryGetValue(CellHandler(objWorkSheet, 1, k), out PropName))
                                {
                                // Set Property from UserInfo Class Fields
                                Prop = typeof(cContactInfo).GetProperty(PropName);
                                if (Prop != null)
                                    {
                                    if (Prop.PropertyType == typeof(string))
                                        {
                                        string value = CellHandler(objWorkSheet, i, k);
                                        if (!sCore.Empty(value)) Prop.SetValue(user, value);
                                        }
                                    else if (Prop.PropertyType == typeof(int))
                                        {
                                        int iValue = CellHandlerInt(objWorkSheet, i, k);
                                        Prop.SetValue(user, iValue);
                                        }
                                     }
                                }
                            }
                        catch
                            {
                            (objWorkSheet.Cells[i, k] as Range).Style = ErrorStyle1;
                            objWorkSheet.Cells[i, Messages] = PropName + " has invalid value type";
                            objCelda.Style = ErrorStyle1;
                            Errors = true;
                            }
                        }

                    // If user manager name is there look up manager and get DN
                    if (!sCore.Empty(manager))
                        {
                        // A contact's manager is looked up as a contact by name.
                        cContactInfo managerUser = new cContactInfo(ServerName);
                        Error = managerUser.Populate(manager);
                        if (!sCore.Empty(Error))
                            {
                            Errors = true;
                            objWorkSheet.Cells[i, Messages] = "Invalid Manager";
                            }
                        user.manager = managerUser.distinguishedName;
                        }

                    // For contacts an unknown country name is ignored silently and no message is
                    // written.
                    if (Country > 0)
                        {
                        string countryName = CellHandler(objWorkSheet, i, Country);
                        int countryCode = tCountries.Get(countryName);
                        if (countryCode > 0) user.countryCode = countryCode;
                        }

                    //  Save all the fields for the user to the LDAP object
                    Error = user.Save(false);
                    if (!sCore.Empty(Error))
                        {
                        objCelda.Style = ErrorStyle1;
                        Errors = true;
                        objWorkSheet.Cells[i, Messages] = Error;
                        }
                    else
                        {
                        // Contacts are moved whenever an OU column exists, with no check against
                        // their current OU.
                        if (OU > 0)
                            {
                            Error = user.ChangeOU(ldap);
                            if (!sCore.Empty(Error))
                                {
                                objCelda.Style = ErrorStyle1;
                                objWorkSheet.Cells[i, Messages] = Error;
                                Errors = true;
                                }
                            }
                        tContacts.Insert(domain, user);
                        }
                   }
               } //if (IsUser)
            } //for (int i = 2; i <= ObjRow.Rows.Count;

        // Auto fit columns
        objCelda = objWorkSheet.Columns;
        // AutoFit runs before the close so widths fit the written messages.
        objCelda.AutoFit();

        // Close the Workbook
        objWorkBook.Close(true, Missing.Value, Missing.Value);

        // Close(true) above has already saved the colours and messages into the same file the user
        // chose.
        if (Errors)
            MessageBox.Show("Errors were found in the spreadsheet - Highlighted rows were not imported.\nYellow means incorrect information or duplicate names, Blue is missing information.\nError messages are in the right most column");
        else
            MessageBox.Show("Import Complete");

        if (ProcessItemHandler != null) ProcessItemHandler("Import Complete");
        }
    catch (Exception ex)
        {
        Trace.WriteLine("Import Error:\r\n" + ex.ToString());
        MessageBox.Show(String.Format("Import aborted with error:  {0}", ex.ToString()));
        }
    finally
        {
        try { objApplication.Quit(); } catch {}
        ReleaseObject(new object[] { ErrorStyle1, ErrorStyle2, ObjRow, objCelda, objWorkSheet, objWorkBook, objApplication });
        }

    // Opens the saved workbook for review only when some row failed.
    if (Errors) OpenFile(file);
    }//ImportUsers()


/// <summary>
/// Imports groups from the first sheet, one group–member pair per row. A group is created the first
/// time its name and OU are seen, and later rows naming the same group only add members. Messages
/// and colours are written back as in ImportUsers.
/// </summary>
public static void ImportGroups(Domain domain, string ServerName, bool IsNew = false)
    {
    // A cancelled dialog returns null and ends the import before Excel starts.
    string file = GetFile(true, "Excel Files (*.xls;*.xlsx;)|*.xls;*.xlsx;|All Files (*.*)|*.*", "xlsx");
    if (file == null) return;

    _Application objApplication = null;
    Workbook objWorkBook = null;
    _Worksheet objWorkSheet = null;
    Range range = null;
    Range ObjRow = null;
    Style ErrorStyle1 = null;
    Style ErrorStyle2 = null;
    bool Errors = false;

    try
        {
        // Excel is started hidden and closed in the finally block, as in ImportUsers.
        objApplication = new Microsoft.Office.Interop.Excel.Application();
        objWorkBook = objApplication.Workbooks.Open(file, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, 
            Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value, Missing.Value);
        // Only the first worksheet is read.
        objWorkSheet = (_Worksheet)(objWorkBook.Sheets[1]);
        ObjRow = objWorkSheet.UsedRange;

        // The error styles are added, or reused if an earlier import already created them.
        try
            {
            ErrorStyle1 = objWorkBook.Styles.Add("ErrorStyle1");
            ErrorStyle2 = objWorkBook.Styles.Add("ErrorStyle2");
            }
        catch
            {
            ErrorStyle1 = objWorkBook.Styles["ErrorStyle1"];
            ErrorStyle2 = objWorkBook.Styles["ErrorStyle2"];
            }

        ErrorStyle1.Interior.Color = ColorTranslator.ToOle(Color.Yellow);
        ErrorStyle2.Interior.Color = ColorTranslator.ToOle(Color.LightBlue);

        // RowCount is fixed from UsedRange before the Messages column is added, so the loop does
        // not grow with the sheet.
        int ColCount = ObjRow.Columns.Count;
        int RowCount = ObjRow.Rows.Count;

        // Table field column numbers
        int Name = 0;
        // Column positions are 1-based and 0 means the header is missing.
        int OU = 0;
        int GroupType = 0;
        int Member = 0;
        int MemberOU = 0;
        int Description = 0;
        int Email = 0;
        int Messages = 0;
        int Notes = 0;

        // Get Field Position Numbers in spreadsheet
        for (int i = 1; i <= ColCount; i++)
            {
            // Headers are matched in any case: "groupname", "groupou", "grouptype", "member",
            // "memberou", "description", "email", "messages" and "notes".
            string header = CellHandler(objWorkSheet, 1, i).ToLower();
            switch (header)
                {
                case "groupname":
                    Name = i;
                    break;
                case "groupou":
                    OU = i;
                    break;
                case "grouptype":
                    GroupType = i;
                    break;
                case "member":
                    Member = i;
                    break;
                case "memberou":
                    MemberOU = i;
                    break;
                case "description":
                    Description = i;
                    break;
                case "email":
                    Email = i;
                    break;
                case "messages":
                    Messages = i;
                    break;
                case "notes":
                    Notes = i;
                    break;
                }
            }

        // GroupName is required to be present in the first row
        if (Name == 0 || (IsNew && OU == 0 || GroupType == 0))
            {
            // As written, GroupName and GroupType are always required, and GroupOU is required
            // only when IsNew is true.
            MessageBox.Show("The worksheet is missing one or more column headers.\n'GroupName', 'GroupOU' and 'GroupType' must all be present - Cannot import");
            return;
            }

        // Messages (error messages column) may not be in the spreadsheet, so add it
        if (Messages == 0)
            {
            // Adds the Messages column after the last used one and extends ColCount so the row
            // ranges include it.
            Messages = ColCount = ObjRow.Columns.Count + 1;
            range = objWorkSheet.Cells[1, Messages]  as Range;
            range.Font.Bold = true;
            range.Value2 = "Messages".PadRight(60);
            }


        string result = "";
        // Rows are read from 2 through the last used row; row 1 holds the headers.
        for (int i = 2; i <= RowCount; i++)
            {
            string name = CellHandler(objWorkSheet, i, Name);
            string ou = OU == 0 ? "" : CellHandler(objWorkSheet, i, OU);
            string typeString = CellHandler(objWorkSheet, i, GroupType);
            string member = Member == 0 ? "" : CellHandler(objWorkSheet, i, Member);
            string memberOU = MemberOU == 0 ? "" : CellHandler(objWorkSheet, i, MemberOU);
            if (Notes > 0) CellHandler(objWorkSheet, i, Notes);
        
            // The GroupOU cell is joined as-is ahead of the domain components, so it must already
            // be in RDN form, for example "OU=Groups".
            string dcString = ou + "," + cDN.GetDCFromDNS(ServerName);

            if (ProcessItemHandler != null) ProcessItemHandler(name);

            // Row range used for colouring; unlike ImportUsers, old formats on the row are not
            // cleared first.
            range = objWorkSheet.Range[objWorkSheet.Cells[i, 1], objWorkSheet.Cells[i, ColCount]];

            // Skip if the Name is blank
            if (sCore.Empty(name)) continue;

            // A new row also needs an OU and a type; rows that fail are skipped without any
            // message.
            if (!(sCore.Empty(name) || (IsNew && (sCore.Empty(ou) || sCore.Empty(typeString)))))
                {
                // Add a row
                if (!sCore.Empty(typeString))
                    {
                    // Rows are handled only when they have a type cell, even when the group
                    // already exists and only a member is being added.
                    string Path = "CN=" + name + "," + dcString;
                    cGroupInfo group = new cGroupInfo(ServerName, Path);
                    // A null Entry means no group exists at this path, so it is created. An
                    // existing group goes straight to the member step, which lets a group be
                    // listed once per member on consecutive rows.
                    if (group.Entry == null)
                        {
                        // The type is read by substring: "Global Security" sets IsGlobal and
                        // IsSecurity, and text with neither "security" nor any scope leaves every
                        // flag false.
                        group.IsGlobal = typeString.ToLower().Contains("global");
                        group.IsUniversal = typeString.ToLower().Contains("universal");
                        group.IsDomainLocal = typeString.ToLower().Contains("domain local");
                        group.IsSecurity = typeString.ToLower().Contains("security");

                        // New creates the group in the container DN; a failure here skips the rest
                        // of the row, including its member.
                        result = group.New(dcString, name);
                        if (!sCore.Empty(result))
                            {
                            range.Style = ErrorStyle1;
                            Errors = true;
                            objWorkSheet.Cells[i, Messages] = "Cannot Add Group:  " + result;
                            continue;
                            }

                        // Absent columns give empty strings, so a new group gets blank mail,
                        // description and info.
                        group.mail = Email == 0 ? "" : CellHandler(objWorkSheet, i, Email);
                        group.description = Description == 0 ? "" : CellHandler(objWorkSheet, i, Description);
                        group.info = Notes == 0 ? "" : CellHandler(objWorkSheet, i, Notes);

                        // Save all the fields for the Group to the LDAP object
                        result = group.Save(false);
                        if (!sCore.Empty(result))
                            {
                            range.Style = ErrorStyle1;
                            Errors = true;
                            objWorkSheet.Cells[i, Messages] = "Cannot Add Group:  " + result;
                            continue;
                            }

                        // The local table gets the group only after a successful save.
                        tGroups.InsertGroup(domain, group);
                        }

                    // Add member to the group
                    if (!sCore.Empty(member) && !sCore.Empty(memberOU))
                        {
                        // The member's path is built the same way, from the raw MemberOU cell plus
                        // the domain components, and the member is looked up as a user.
                        dcString = memberOU + "," + cDN.GetDCFromDNS(ServerName);
                        Path = "CN=" + member + "," + dcString;

                        // Both Member and MemberOU must be filled; a member name without an OU is
                        // ignored with no message.
                        cUserInfo memberUser = new cUserInfo(ServerName, Path);
                        if (memberUser.Entry == null)
                            {
                            range.Style = ErrorStyle1;
                            Errors = true;
                            objWorkSheet.Cells[i, Messages] = "Cannot Find Member";
                            }
                        else
                            {
                            // Adds the member by distinguished name and, on success, writes
                            // "<name> added" into the Messages cell.
                            result = sLDAP.AddGroupMember(ServerName, group.distinguishedName, memberUser.distinguishedName);
                            if (!sCore.Empty(result))
                                {
                                range.Style = ErrorStyle1;
                                Errors = true;
                                objWorkSheet.Cells[i, Messages] = "Cannot Add Member";
                                }
                            else
                                objWorkSheet.Cells[i, Messages] = memberUser.name + " added";
                            }
                        }//if (!string.IsNullOrEmpty(Member))
                    }//if (!string.IsNullOrEmpty(TypeString))
                }//if(!(string.IsNullOrEmpty(Name)
            }// for (int i = 2; i <= RowNum; i++)
        
        // Widths are fitted before the save so the messages are readable.
        range = objWorkSheet.Columns;
        range.AutoFit();

        // Saves the messages and colours back into the chosen file.
        objWorkBook.Close(true, Missing.Value, Missing.Value);

        // If Errors were found set file back so it will open the workbook to the user
        if (Errors)
            {
            // On errors, file keeps its path so the workbook opens below for review.
            if (ProcessItemHandler != null) ProcessItemHandler("Import Completed with Errors");
            MessageBox.Show("Errors were found in the spreadsheet - Highlighted rows were not imported.\nYellow means incorrect information or duplicate names, Blue is missing information.\nError messages are in the right most column");
            }
        else
            {
            if (ProcessItemHandler != null) ProcessItemHandler("Import Complete");
            // Clearing file on success makes OpenFile skip it, so the workbook opens only after
            // errors or an exception.
            MessageBox.Show("Import Complete"); file = "";
            }
        }
    catch (Exception ex)
        {
        MessageBox.Show(String.Format("Import aborted with error:  {0}", ex.ToString()));
        }
    finally
        {
        // Cleanup
        try { objApplication.Quit(); } catch {}
        // Releases the COM wrappers so the Excel process can exit.
        ReleaseObject(new object[] { ObjRow, range, objWorkSheet, objWorkBook, objApplication });
        }

    // OpenFile also ignores an empty name or a file that does not exist.
    if (file != null) OpenFile(file);
    } //ImportGroups()


/// <summary>
/// Writes tab-separated text in UTF-16, despite the .csv default, one line per item, reading each
/// header name as a property of T; returns "" on success or on a cancelled dialog, otherwise the
/// error text.
/// </summary>
public static string ExportToCSV<T>(List<T> list, string[] header)
    {
    string sError = "";

    try
        {
        // The dialog's default extension is csv, and an empty or null choice returns "" without
        // writing.
        string path = GetFile(false, "CSV Files (*.csv;*.txt)|*.csv;*.txt|All Files(*.*)|*.*", "csv");
        if (sCore.Empty(path)) return "";

        // Encoding.Unicode writes UTF-16 little-endian with a byte order mark, which Excel reads
        // as tab-delimited Unicode text.
        using (StreamWriter outfile = new StreamWriter(path, false, Encoding.Unicode))
            {
            bool isFirst;

            isFirst = true;
            // Header names that are not properties of T are skipped, and each row below applies
            // the same filter, so every line has the same columns in the same order.
            foreach(string h in header)
                {
                // GetProperty is case-sensitive, so a header must match the property name exactly.
                PropertyInfo pi = typeof(T).GetProperty(h);
                if (pi != null)
                    {
                    outfile.Write((isFirst ? "" : "\t") + h);
                    isFirst = false;
                    }
                }
            outfile.WriteLine();

            object val;
            // Unlike Export, this loop never checks Cancel.
            foreach (T item in list)
                {
                isFirst = true;
                foreach (string h in header)
                    {
                    PropertyInfo pi = typeof(T).GetProperty(h);
                    if (pi != null)
                        {
                        val = pi.GetValue(item, null);
                        // Progress is reported with the first written column of each item.
                        if (isFirst && ProcessItemHandler != null) ProcessItemHandler(val == null ? "" : val.ToString());
                        string output;
                        // Null values become empty fields.
                        if (val == null)
                            {
                            output = "";
                            }
                        else if (pi.PropertyType == typeof(string))
                            {
                            // Strings are quoted, with inner quotes doubled: He said "hi" becomes
                            // "He said ""hi""".
                            output = String.Format("\"{0}\"", val.ToString().Replace("\"", "\"\""));
                            }
                        else if (pi.PropertyType == typeof(DateTime) || pi.PropertyType == typeof(DateTime?))
                            {
                            // The cast works for both DateTime and a DateTime? holding a value,
                            // since a boxed nullable is a boxed DateTime; the "/" in the format is
                            // replaced by the current culture's date separator.
                            output = ((DateTime)val).ToString("yyyy/MM/dd HH:mm:ss");
                            }
                        else
                            {
                            output = val.ToString();
                            }
                        outfile.Write((isFirst ? "" : "\t") + output);
                        isFirst = false;
                        }
                    }
                outfile.WriteLine();
                }

            // The using block would also close the writer; the explicit Flush and Close just end
            // it here.
            outfile.Flush(); outfile.Close();
            }

        // The file opens only when the user confirms, through OpenFile and the .csv file
        // association.
        DialogResult x = MessageBox.Show("Open CSV File in Excel?", "Export", MessageBoxButtons.OKCancel);
        if (x == DialogResult.OK)
            OpenFile(path);
        }
    catch(Exception ex)
        {
        sError = "Error in Export:\r\n" + ex.Message;
        MessageBox.Show(sError);
        }

    // Returns "" on success; an error is both shown and returned.
    return sError;
    } //ExportToCSV()


/// <summary>
/// Builds an HTML table from every grid column and row and renders it with iTextSharp's HtmlWorker
/// into a landscape Letter PDF, then opens it.
/// </summary>
public static void ExportToPDF(DataGridView objDataGridView)
    {
    string htmlString = string.Empty;
    string path = string.Empty;
    // A cancelled dialog ends the method with nothing written.
    SaveFileDialog dlg = new SaveFileDialog();
    dlg.Filter = "PDF files(*.pdf)|*.pdf";
    dlg.FilterIndex = 2;
    dlg.RestoreDirectory = true;

    if (dlg.ShowDialog() == DialogResult.OK)
        {
        path = dlg.FileName;
        try
            {
            //Build HTML String from datagrid
            StringBuilder sb = new StringBuilder();
            // Cell and header text is HTML-encoded, so characters such as < and & appear as text
            // instead of breaking the markup.
            sb.Append("<table>");
            sb.Append("<tr>");
            // Every column is included, hidden ones too, in the grid's index order.
            for (int i = 0; i < objDataGridView.Columns.Count; i++)
                sb.Append("<th style=\"font-size:8px;\">" + System.Net.WebUtility.HtmlEncode(objDataGridView.Columns[i].HeaderText) + "</th>");
            sb.Append("</tr>");
            for (int i = 0; i < objDataGridView.Rows.Count; i++)
                {
                // Header text is 8px and body rows are 6px so wide grids fit across the page.
                sb.Append("<tr style=\"font-size:6px;\">");
                for (int j = 0; j < objDataGridView.Columns.Count; j++)
                    sb.Append(String.Format("<td>{0}</td>", System.Net.WebUtility.HtmlEncode(Convert.ToString(objDataGridView.Rows[i].Cells[j].Value))));
                sb.Append("</tr>");
                }
            sb.Append("<td>Total:</td></tr>");
            sb.Append("</table>");
            htmlString = sb.ToString();

            // Margins are left 10, right 10, top 20 and bottom 20 points on a rotated Letter page.
            Document document = new Document(PageSize.Letter.Rotate(), 10, 10, 20, 20);
            // GetInstance ties the writer to the document, so content parsed after Open is written
            // to the file stream.
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));

            document.Open();

            // Adds a border of 1 on the table and a light blue background on header cells.
            StyleSheet styles = new StyleSheet();
            styles.LoadTagStyle("table", "border", "1");
            styles.LoadTagStyle("th", "bgcolor", "LightBlue");

            HtmlWorker hw = new HtmlWorker(document);
            hw.Style = styles;
            // HtmlWorker turns the HTML into iTextSharp elements and adds them to the open
            // document; Close then finishes the PDF.
            hw.Parse(new StringReader(htmlString));
            document.Close();
            // Opens the PDF with its associated program, or shows its saved path.
            OpenFile(path);
            }
        catch
             {
             throw;
             }
        }
    } //ExportToPDF()


/// <summary>
/// Creates the two error styles in the workbook, or fetches them when they already exist, and
/// colours them yellow and light blue; the colours are set on the workbook's named styles.
/// </summary>
public static void SetStyles(Workbook workbook, Style style1, Style style2)
    {
    try
        {
        style1 = workbook.Styles.Add("ErrorStyle1");
        style2 = workbook.Styles.Add("ErrorStyle2");
        }
    catch
        {
        style1 = workbook.Styles["ErrorStyle1"];
        style2 = workbook.Styles["ErrorStyle2"];
        }

    style1.Interior.Color = ColorTranslator.ToOle(Color.Yellow);
    style2.Interior.Color = ColorTranslator.ToOle(Color.LightBlue);
    }


/// <summary>
/// Returns the DataPropertyName of each visible, data-bound column in the grid's column index
/// order, not its display order, leaving out any column bound to "IsActive" in any case.
/// </summary>
public static string[] GetGridColumnFields(DataGridView grid)
    {
    List<string> header = new List<string>();

    for (int i = 0; i < grid.Columns.Count; i++)
        {
        string DataPropertyName = grid.Columns[i].DataPropertyName;
        // Unbound columns have an empty DataPropertyName and are skipped, since there is no
        // property to read.
        if (DataPropertyName.Equals("IsActive", StringComparison.CurrentCultureIgnoreCase)) continue;
        if (sCore.Empty(DataPropertyName)) continue;

        if (grid.Columns[i].Visible)
            header.Add(DataPropertyName);
        }

    // The names are property names, in the form the exporters pass to GetProperty.
    return header.ToArray();
    }

/// <summary>
/// Builds a full DN for a container from spreadsheet OU text, adding the domain components that
/// cDN.GetDCFromDNS derives from the server name.
/// </summary>
public static string CreateDNforOU(string serverName, string ouName)
    {
    // Text that already starts with "OU=" or "CN=" is kept as the path, for example
    // "OU=Sales,OU=HQ"; the test is case-sensitive, so "ou=Sales" goes to the last branch.
    if (ouName.StartsWith("OU=") || ouName.StartsWith("CN=")) return ouName + "," + cDN.GetDCFromDNS(serverName);

    // "Users" in any case maps to the built-in CN=Users container, which is not an OU.
    if (ouName.Equals("Users", StringComparison.InvariantCultureIgnoreCase)) return "CN=Users," + cDN.GetDCFromDNS(serverName);

    // Any other text is taken as one OU name: "Sales" becomes "OU=Sales," followed by the domain
    // components.
    return "OU=" + ouName + "," + cDN.GetDCFromDNS(serverName);
    }

/// <summary>
/// Opens a file with the program associated with its extension; empty names and missing files are
/// ignored.
/// </summary>
public static void OpenFile(string fileName)
    {
    if (sCore.Empty(fileName)) return;

    FileInfo fi = new FileInfo(fileName);
    // Checking existence first means a failed export or an unsaved file opens nothing.
    if (!fi.Exists) return;
    
    try
        {
        // Process.Start on a document path opens it through the shell association.
        Process.Start(fileName);
        }
    catch
        {
        // When no program can open it, the saved path is shown instead.
        MessageBox.Show("Excel file saved at " + fileName);
        }

    }

/// <summary>
/// Shows an open dialog when open is true, which requires an existing file, or a save dialog that
/// adds the default extension; returns the chosen path, or null when the dialog is not confirmed.
/// </summary>
public static string GetFile(bool open, string filter = "Excel Files (*.xls;*.xlsx;)|*.xls;*.xlsx;|All Files (*.*)|*.*", string defaultExt = "xlsx")
    {
    DialogResult result;
    string fileName;

    if (open)
        {
        OpenFileDialog dlg = new OpenFileDialog();
        dlg.RestoreDirectory = true;
        dlg.Title = "Import";
        dlg.DefaultExt = defaultExt;
        dlg.Filter = filter;
        dlg.CheckFileExists = true;
        dlg.CheckPathExists = true;
        result = dlg.ShowDialog();
        fileName = dlg.FileName;
        }
    else
        {
        SaveFileDialog saveFileDialog1 = new SaveFileDialog();
        saveFileDialog1.AddExtension = true;
        saveFileDialog1.CheckPathExists = true;
        saveFileDialog1.DefaultExt = defaultExt;
        saveFileDialog1.Filter = filter;
        saveFileDialog1.RestoreDirectory = true;
        saveFileDialog1.Title = "Export";
        result = saveFileDialog1.ShowDialog();
        fileName = saveFileDialog1.FileName;
        }

    // Any result other than OK, such as Cancel, returns null.
    if (result == DialogResult.OK)
        {
        return fileName;
        }

    return null;
    }

/// <summary>
/// Returns a cell as trimmed text, with "" for empty cells and for any read failure; a numeric cell
/// comes back as Excel's number text, e.g. 12345 gives "12345".
/// </summary>
static string CellHandler(_Worksheet worksheet, int row, int column)
    {
        string val;
        try
            {
            // get_Value returns null for an empty cell and a boxed double, string, bool or
            // DateTime otherwise.
            object obj = (worksheet.Cells[row, column]  as Range).get_Value(Missing.Value);
            val = obj == null ? "" : obj.ToString().Trim();
            }
        catch
            {
            val = "";
            }

        return val;
    }

/// <summary>
/// Returns a cell as a date only when Excel gives back a DateTime, which it does for date-formatted
/// cells; any other content fails the cast and gives null.
/// </summary>
static DateTime? CellHandlerDT(_Worksheet worksheet, int row, int column)
    {
        DateTime? value;
        try
            {
            object obj = (worksheet.Cells[row, column]  as Range).get_Value(Missing.Value);
            // The cast is an unboxing, so a boxed double or a date typed as text throws and ends
            // in the catch.
            value = obj == null ? null : (DateTime?)obj;
            }
        catch
            {
            value = null;
            }

        return value;
    }

/// <summary>
/// Returns a cell as an int, with 0 for empty cells and for anything that cannot be converted.
/// </summary>
static int CellHandlerInt(_Worksheet worksheet, int row, int column)
    {
        int value;
        try
            {
            dynamic obj = (worksheet.Cells[row, column]  as Range).get_Value(Missing.Value);
            // Through dynamic, the cast to int truncates Excel's double values, so 3.7 gives 3,
            // while text such as "5" has no conversion, throws and gives 0.
            value = obj == null ? 0 : (int)obj;
            }
        catch
            {
            value = 0;
            }

        return value;
    }

/// <summary>
/// Releases each wrapper, then runs a collection and waits for finalizers so no runtime-callable
/// wrapper keeps Excel alive.
/// </summary>
static private void ReleaseObject(object[] objects)
    {
    foreach (object o in objects) ReleaseObject(o);
    // The collection comes after all releases so any wrappers still waiting for finalization are
    // cleaned up too.
    GC.Collect();
    GC.WaitForPendingFinalizers();
    }

/// <summary>
/// Drops every reference the runtime holds on one COM object.
/// </summary>
static private void ReleaseObject(object obj)
    {
        try
            {
            // ReleaseComObject returns the remaining count, so looping until 0 frees the wrapper
            // even when it was handed out more than once; any exception, for example from a null
            // entry, is swallowed.
            while (Marshal.ReleaseComObject(obj) > 0) {}
            }
        catch { }
        obj = null;
    }
} //sExcel
} //namespace
