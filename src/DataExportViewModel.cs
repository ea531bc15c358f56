/*
 * Drives the export of an Excel cell range to a DBase or FoxPro table file. User choices flow
 * through property setters: changing the range text, header mode or format drops the cached
 * ExcelDataTable, and the TableFields getter rebuilds it lazily through CreateDataTable. RunExport
 * then resolves overwrites with DeleteExistingFile and writes the table bytes, plus memo bytes
 * when present, while a progress dialog is shown. Saved settings and the recent-file list are
 * loaded from isolated storage when the view model is constructed and stored again on Dispose. The
 * constructor must set Worksheet and the collections before ApplySettings, because the defaults it
 * applies resolve the current selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using Microsoft.Win32;
using RendaTro.Excel.DbfMate.Common;
using RendaTro.Excel.DbfMate.Data;
using Application = Microsoft.Office.Interop.Excel.Application;
#pragma warning disable 1591

namespace RendaTro.Excel.DbfMate.UI
{
    public partial class DataExportViewModel : BaseViewModel, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Set once by Dispose(bool), so later Dispose calls do nothing.
        /// </summary>
        private bool _disposed;
        private Application _application;
        private ObservableCollection<DbaseField> _tableFields;
        /// <summary>
        /// ApplySettings picks the entry whose Name is "DBase", ignoring case, and ReadAppSettings
        /// matches saved settings by Id. Both entries use ".dbf", so switching format keeps the
        /// file extension.
        /// </summary>
        private List<ExportFormat> _exportFormats = new List<ExportFormat>
                                                        {
                                                            new ExportFormat(DataCommon.DbaseFileType.DBase, "DBase", ".dbf", "DBase tables (.dbf)|*.dbf"),
                                                            new ExportFormat(DataCommon.DbaseFileType.FoxPro, "FoxPro", ".dbf", "FoxPro tables (.dbf)|*.dbf"),
                                                        };

        private DataCommon.HeaderOriginMode _headerOriginMode;
        private ExportFormat _selectedExportFormat;
        private string _outputFileName;
        private string _sourceRangeStr;
        private bool _sourceRangeError;
        private bool _tableFieldError;
        private bool _openOutputFile;
        private CodePageMark _selectedCodePageMark;
        /// <summary>
        /// Non-null only between StartProgressDialog and StopProgressDialog; the export's progress
        /// handler reports through it.
        /// </summary>
        private IProgressDialog _progressDialog;
        private string _applicationMessage;

        #endregion

        #region Properties

        /// <summary>
        /// Data container (Table header + Data)
        /// </summary>
        private ExcelDataTable DataTable { get; set; }

        /// <summary>
        /// Validates the source range when HeaderOriginMode or SourceRange changes.
        /// </summary>
        private void ValidateSourceRange()
        {
            // A missing or empty range is an error whatever the header mode.
            if (SourceRange == null || SourceRange.Rows.Count == 0 || SourceRange.Columns.Count == 0)
            {
                SourceRangeError = true;
                return;
            }

            switch (HeaderOriginMode)
            {
                case DataCommon.HeaderOriginMode.FirstRow:
                    // The first row holds the field names, so at least one data row must follow
                    // it wherever the range starts: A1:C1 and A5:C5 are both errors.
                    SourceRangeError = SourceRange.Rows.Count < 2;
                    break;

                // ColumnName uses the same rule as FirstRow: fewer than two rows is an error.
                case DataCommon.HeaderOriginMode.ColumnName:
                    SourceRangeError = SourceRange.Rows.Count < 2;
                    break;

                // Without a header row every row is data, so a single row is enough.
                case DataCommon.HeaderOriginMode.NoHeaders:
                    SourceRangeError = SourceRange.Rows.Count < 1;
                    break;

                // Any other mode value is treated as unusable.
                default:
                    SourceRangeError = true;
                    break;
            }
        }

        #region Export settings

        public string ApplicationMessage
        {
            get { return _applicationMessage; }
            set
            {
                _applicationMessage = value;
                OnPropertyChanged("ApplicationMessage");
            }
        }

        /// <summary>
        /// Gets or sets the worksheet to be exported.
        /// </summary>
        public Worksheet Worksheet { get; set; }

        /// <summary>
        /// Codepage to use for DBF export
        /// </summary>
        public CodePageMark SelectedCodePageMark
        {
            get { return _selectedCodePageMark; }
            // Once a table exists, its header gets a new CodePageMark built from the selection.
            // Before that the value is only kept, and CreateDataTable passes it to ExcelDataTable.
            set
            {
                _selectedCodePageMark = value;
                if (_selectedCodePageMark != null && DataTable != null)
                {
                    DataTable.TableHeader.CodePage = new CodePageMark(_selectedCodePageMark);
                }
                OnPropertyChanged("SelectedCodePageMark");
            }
        }

        /// <summary>
        /// Collection of codepages that can be used to output DBF files
        /// </summary>
        public IEnumerable<CodePageMark> CodePageMarks
        {
            // Marks flagged invalid are filtered out, so both the offered list and the lookups in
            // ApplySettings and ReadAppSettings see only the remaining ones.
            get { return DataCommon.CodePageMarks.Where(p => !p.IsInvalid); }
        }

        #endregion

        /// <summary>
        /// Get or sets whether to launch the exported file from current folder.
        /// </summary>
        public bool OpenOutputFile
        {
            get
            {
                return _openOutputFile;
            }
            set
            {
                _openOutputFile = value;
                OnPropertyChanged("OpenOutputFile");
            }
        }

        /// <summary>
        /// Gets or sets the source range from which export DBF 
        /// </summary>
        public string SourceRangeStr
        {
            get { return _sourceRangeStr; }

            set
            {
                // The check is skipped while the current text is empty, so the first assignment is
                // always processed. Later re-entries of the same address, in any letter case,
                // change nothing and keep the existing table.
                if (!string.IsNullOrEmpty(_sourceRangeStr) && _sourceRangeStr.Equals(value, StringComparison.InvariantCultureIgnoreCase))
                    return;

                _sourceRangeStr = value;
                OnPropertyChanged("SourceRangeStr");
                try
                {
                    // Worksheet.Range throws for text Excel cannot parse, and a null Worksheet
                    // throws here as well. Both cases land in the catch and mark the range as an
                    // error.
                    SourceRange = Worksheet.Range[_sourceRangeStr, Type.Missing];
                    SourceRangeError = false;
                    // Set the correct selection
                    SourceRange.Select();
                    // A list such as "A1:B2,D1:E2" still resolves and is selected in Excel, but is
                    // rejected here, so SourceRangeError ends up true.
                    if (_sourceRangeStr.Contains(","))
                    {
                        throw new ArgumentException("Non-contiguous ranges are not supported.");
                    }
                    // Only a single block gets this far; the header mode decides how many rows it
                    // needs.
                    ValidateSourceRange();
                }
                catch (Exception)
                {
                    //Invalid range
                    SourceRangeError = true;
                }

                // The dimension text depends on SourceRange and SourceRangeError, which have both
                // just changed. The table is dropped even when the range is invalid, so no fields
                // from an old range remain.
                OnPropertyChanged("SourceRangeDimensionStr");
                ReleaseDataTable();
            }
        }

        public string WorksheetName
        {
            get { return Worksheet == null ? string.Empty : Worksheet.Name; }
        }

        public string SourceRangeDimensionStr
        {
            get
            {
                // For A1:C10 this reads "3 columns x 10 rows"; a missing or invalid range shows
                // zeros.
                return (!SourceRangeError && SourceRange != null && SourceRange.Cells != null)
                           ? string.Format("{0} columns x {1} rows", SourceRange.Columns.Count, SourceRange.Rows.Count)
                           : "0 columns x 0 rows";
            }
        }

        /// <summary>
        /// Checks if the defined range of cell can be used for export.
        /// </summary>
        public bool SourceRangeError
        {
            get { return _sourceRangeError; }

            set
            {
                _sourceRangeError = value;
                OnPropertyChanged("SourceRangeError");
                // TableStructureEnabled is raised as well, so bindings on it re-read after every
                // change of this flag.
                OnPropertyChanged("TableStructureEnabled");
            }
        }

        /// <summary>
        /// Checks if the table structure can be used to create a DBF file.
        /// </summary>
        public bool TableFieldError
        {
            get { return _tableFieldError; }
            set
            {
                // Set by OnTableFieldStateChanged; RunExportCanExecute keeps the export disabled
                // while it is true.
                _tableFieldError = value;
                OnPropertyChanged("TableFieldError");
            }
        }

        /// <summary>
        /// Cell range to export
        /// </summary>
        public Range SourceRange { get; private set; }

        /// <summary>
        /// Available field types per selected export format
        /// </summary>
        public ObservableCollection<FieldTypeEntity> FieldTypes { get; private set; }

        /// <summary>
        /// Available file export formats.
        /// </summary>
        public List<ExportFormat> ExportFormats { get { return _exportFormats; } private set { _exportFormats = value; } }

        /// <summary>
        /// Gets or sets the selected export dataset ( format DBase, FoxPro, etc.)
        /// </summary>
        public ExportFormat SelectedExportFormat
        {
            get { return _selectedExportFormat; }
            set
            {
                _selectedExportFormat = value;
                OnPropertyChanged("SelectedExportFormat");
                //Replace the extension if a file is selected
                if (!string.IsNullOrEmpty(OutputFileName) && _selectedExportFormat != null)
                {
                    // Example: "C:\out\sales.txt" becomes "C:\out\sales.dbf".
                    OutputFileName = Path.ChangeExtension(OutputFileName, _selectedExportFormat.DefaultExtension);
                }
                // The table is dropped because ExcelDataTable takes the format Id. The type list
                // is rebuilt for the new format; PopulateFieldTypes throws when the value is null.
                ReleaseDataTable();
                PopulateFieldTypes();
            }
        }

        /// <summary>
        /// Where to get column names:
        /// None - will be produced the column' names like F1, F2,..., Fn.
        /// FirstRow - in the first row of a range is already defined column names.
        /// </summary>
        public DataCommon.HeaderOriginMode HeaderOriginMode
        {
            get { return _headerOriginMode; }
            set
            {
                // Re-setting the same mode returns early and keeps the table. A real change drops
                // the table and re-checks the range, because the number of rows required depends
                // on the mode.
                if (_headerOriginMode == value)
                    return;
                _headerOriginMode = value;
                OnPropertyChanged("HeaderOriginMode");
                ReleaseDataTable();

                ValidateSourceRange();
            }
        }

        /// <summary>
        /// Defined tables structure to create DBF file.
        /// </summary>
        public ObservableCollection<DbaseField> TableFields
        {
            get
            {
                // Builds the table lazily on the first read after ReleaseDataTable. When
                // CreateDataTable refuses (bad range or no format), the getter returns null.
                if (DataTable == null || DataTable.TableHeader == null)
                    CreateDataTable();

                return _tableFields;
            }
        }

        /// <summary>
        /// Physical path to the DBF file that is going to be created.
        /// </summary>
        public string OutputFileName
        {
            get { return _outputFileName; }
            set
            {
                // Assigning the same path raises no notification.
                if (_outputFileName == value)
                    return;
                _outputFileName = value;
                OnPropertyChanged("OutputFileName");
            }
        }

        /// <summary>
        /// List of defined name ranges in current workbook.
        /// </summary>
        public ObservableCollection<string> NamedRanges { get; private set; }

        /// <summary>
        /// List of last export file names.
        /// </summary>
        public ObservableCollection<string> OutputFileNames { get; private set; }

        #endregion

        #region Commands

        public RootedCommandBase BrowseFilesCommand { get; set; }

        public RootedCommandBase RunExportCommand { get; set; }

        public RootedCommandBase SelectWorksheetCommand { get; set; }
        #endregion

        #region Constructor/Destructor

        /// <summary>
        /// Class constructor
        /// </summary>
        /// <param name="application">Reference to the entry Application class</param>
        public DataExportViewModel(Application application, DataExportWindow mainWindow)
        {
            _application = application;
            MainWindow = mainWindow;
            OutputFileNames = new ObservableCollection<string>();
            // The "as" cast yields null when the active sheet is not a worksheet, for example a
            // chart sheet.
            Worksheet = _application.ActiveSheet as Worksheet;
            FieldTypes = new ObservableCollection<FieldTypeEntity>();
            NamedRanges = new ObservableCollection<string>();
            // Worksheet and the collections must exist before ApplySettings, which fills
            // NamedRanges and resolves the selection. Commands are created last.
            ApplySettings();
            ConfigureCommands();
        }

        #endregion

        #region Event handlers

        private void OnTableFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "IsDisabled" changes trigger a recheck; other field property changes are
            // ignored.
            switch (e.PropertyName)
            {
                case "IsDisabled":
                    OnTableFieldStateChanged();
                    break;
            }
        }

        private void OnTableFieldStateChanged()
        {
            // Reading TableFields here may build the table. All returns true for an empty list, so
            // a table with no fields also counts as an error. Example: three fields all skipped
            // sets the error, and unskipping one clears it.
            TableFieldError = TableFields.All(f => f.IsSkipped);
        }

        #endregion

        /// <summary>
        /// Handlers are detached before the list is cleared, so discarded fields no longer call
        /// back into this view model. Raising TableFields at the end makes bindings read the getter
        /// again, which rebuilds the table.
        /// </summary>
        public void ReleaseDataTable()
        {
            if (_tableFields != null)
            {
                foreach (var field in _tableFields)
                {
                    field.PropertyChanged -= OnTableFieldPropertyChanged;
                }
                _tableFields.Clear();
                _tableFields = null;
            }
            if (DataTable != null)
            {
                DataTable.Dispose();
                DataTable = null;
            }
            ApplicationMessage = string.Empty;
            OnPropertyChanged("TableFields");
        }

        /// <summary>
        /// Builds the data table from the source range, header mode, format and code page, unless
        /// one is already built or the range cannot be used.
        /// </summary>
        private void CreateDataTable()
        {
            // An existing table is kept as is, so a new one only appears after ReleaseDataTable.
            // The guard also leaves DataTable null when the range or the format is unusable.
            if (DataTable != null || SourceRangeError || SourceRange == null || SelectedExportFormat == null)
                return;

            DataTable = new ExcelDataTable(SourceRange, HeaderOriginMode, SelectedExportFormat.Id, SelectedCodePageMark);
            // The fields are wrapped in an observable collection and each one is watched, so
            // toggling a field updates TableFieldError.
            _tableFields = new ObservableCollection<DbaseField>(DataTable.TableHeader.FieldSubrecords);
            foreach (var field in _tableFields)
            {
                field.PropertyChanged += OnTableFieldPropertyChanged;
            }
            // Evaluated right away, so the error flag matches the new fields before any field
            // changes.
            OnTableFieldStateChanged();
        }

        /// <summary>
        /// Lists the workbook's named ranges and takes the current selection as the source range.
        /// </summary>
        private void InitRanges()
        {
            NamedRanges.Clear();
            // Lists every name in the active workbook's Names collection.
            foreach (Name name in _application.ActiveWorkbook.Names)
            {
                NamedRanges.Add(name.Name);
            }
            // The selection can be something other than a range, such as a shape. The cast then
            // gives null and the source range stays as it was.
            var selection = _application.Selection as Range;
            if (selection != null)
            {
                SourceRangeStr = selection.Address;
            }
        }

        /// <summary>
        /// Takes the worksheet's used range as the source range.
        /// </summary>
        private void SelectWorksheetRange()
        {
            if (Worksheet != null)
            {
                // The address goes through the SourceRangeStr setter, so it is validated and drops
                // the table just like a typed address.
                SourceRangeStr = Worksheet.UsedRange.Address;
            }
        }

        /// <summary>
        /// The list depends only on the format Id: four types for DBase and nine for FoxPro. Any
        /// other Id throws, and a null format throws before the switch.
        /// </summary>
        private void PopulateFieldTypes()
        {
            FieldTypes.Clear();
            switch (SelectedExportFormat.Id)
            {
                case DataCommon.DbaseFileType.DBase:
                    FieldTypes.Add(new FieldTypeEntity("Character", DataCommon.FieldType.Character));
                    FieldTypes.Add(new FieldTypeEntity("Date", DataCommon.FieldType.Date));
                    FieldTypes.Add(new FieldTypeEntity("Logical", DataCommon.FieldType.Logical));
                    FieldTypes.Add(new FieldTypeEntity("Numeric", DataCommon.FieldType.Numeric));
                    break;

                case DataCommon.DbaseFileType.FoxPro:
                    FieldTypes.Add(new FieldTypeEntity("Character", DataCommon.FieldType.Character));
                    FieldTypes.Add(new FieldTypeEntity("Currency", DataCommon.FieldType.Currency));
                    FieldTypes.Add(new FieldTypeEntity("Date", DataCommon.FieldType.Date));
                    FieldTypes.Add(new FieldTypeEntity("DateTime", DataCommon.FieldType.DateTime));
                    FieldTypes.Add(new FieldTypeEntity("Double", DataCommon.FieldType.Double));
                    FieldTypes.Add(new FieldTypeEntity("Integer", DataCommon.FieldType.Integer));
                    FieldTypes.Add(new FieldTypeEntity("Logical", DataCommon.FieldType.Logical));
                    FieldTypes.Add(new FieldTypeEntity("Memo", DataCommon.FieldType.Memo));
                    FieldTypes.Add(new FieldTypeEntity("Numeric", DataCommon.FieldType.Numeric));
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void ApplySettings()
        {
            // Defaults come first and ReadAppSettings runs last, so stored settings override them.
            HeaderOriginMode = DataCommon.HeaderOriginMode.FirstRow;
            // When no remaining mark has Id 3, the selection stays null.
            SelectedCodePageMark = CodePageMarks.FirstOrDefault(c => c.Id == 3);
            OutputFileName = Path.Combine(Environment.CurrentDirectory, "untitled");
            // Set after OutputFileName, so the format setter turns "untitled" into "untitled.dbf".
            SelectedExportFormat = ExportFormats.FirstOrDefault(f => f.Name.Equals("dbase", StringComparison.InvariantCultureIgnoreCase));
            // Needs Worksheet, which the constructor has already set, to resolve the selection
            // address.
            InitRanges();
            ReadAppSettings();
        }

        private void ConfigureCommands()
        {
            BrowseFilesCommand = new RootedCommandBase(BrowseFilesExecuted, BrowseFilesCanExecute);
            RunExportCommand = new RootedCommandBase(RunExportExecuted, RunExportCanExecute);
            // The worksheet command is always enabled.
            SelectWorksheetCommand = new RootedCommandBase(SelectWorksheetRange, () => true);
        }

        #region Command handlers

        private void RunExportExecuted()
        {
            RunExport();
        }

        /// <summary>
        /// Exports data
        /// </summary>
        private void RunExport()
        {
            ApplicationMessage = "Exporting...";

            // Runs before the overwrite check, so even a cancelled export moves the path to the
            // top of the recent list and makes OutputFileName a full path.
            AdjustRecentFiles();

            // A cancellation or failed delete has already set ApplicationMessage and shown any
            // message, so the export just stops.
            if(!DeleteExistingFile())
                return;

            try
            {
                // Create a data table
                CreateDataTable();

                // The dialog opens before the handler is attached and ToBinary runs, so progress
                // events have a dialog to report to.
                StartProgressDialog();
                DataTable.ProgressEvent += (sender, e) => _progressDialog.SetProgress((UInt32) e.Processed, (UInt32) e.TotalCount);
                // The result is keyed by string: "0" holds the table bytes and "1", when present,
                // the memo bytes.
                var result = DataTable.ToBinary();

                // Write main DBF buffer
                var buffer = result["0"].ToArray();
                File.WriteAllBytes(OutputFileName, buffer);

                // Write memo buffer (if exists)
                if (result.ContainsKey("1"))
                {
                    buffer = result["1"].ToArray();
                    // The memo name is derived by DataCommon.GetMemoFilename, the same rule
                    // DeleteExistingFile uses to remove an old memo.
                    var memo = DataCommon.GetMemoFilename(OutputFileName);
                    File.WriteAllBytes(memo, buffer);
                }

                if (File.Exists(OutputFileName))
                {
                    ApplicationMessage = "File has been created";
                    if (OpenOutputFile)
                    {
                        // Process.Start with a file path opens the file in the program associated
                        // with its extension.
                        Process.Start(OutputFileName);
                    }
                }
                StopProgressDialog();
                ApplicationMessage = "Export completed";

                if (!OpenOutputFile)
                {
                    // The confirmation box appears only when the file is not being opened.
                    MessageBox.Show(MainWindow, string.Format("{0} created", OutputFileName), "Export completed", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                // A failure in building, writing or opening closes the dialog and shows the
                // exception message, with its type name as the caption.
                StopProgressDialog();
                ApplicationMessage = "Export failed";
                MessageBox.Show(MainWindow, ex.Message, ex.GetType().ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // StopProgressDialog does nothing once the dialog is gone, so the repeated calls
                // on each path have no further effect.
                StopProgressDialog();
            }
        }

        /// <summary>
        /// Returns true when no file exists or it was removed. Returns false when the user declines
        /// or a delete throws; in that case ApplicationMessage has already been set.
        /// </summary>
        private bool DeleteExistingFile()
        {
            if (!File.Exists(OutputFileName))
                return true;

            var confirmedDeletion = false;

            #region Check features prohibiting deletion
            //All known extended features of FoxPro[+memo] are greater than simple DBase 3
            using (var fileHeader = DataCommon.GetFileTableHeader(OutputFileName))
            {
                // When GetFileTableHeader returns null, only the plain confirmation below is
                // asked.
                if (fileHeader != null)
                {
                    StringBuilder sb = new StringBuilder();
                    // Each detected feature adds one indented line; a table with memo fields and a
                    // CDX index yields two.
                    if (!fileHeader.IsFreeTable)
                    {
                        sb.Append("   - belongs to a database\n");
                    }
                    if ((fileHeader.TableFlags & DbaseTableHeader.DBaseTableFlags.Memo) !=0)
                    {
                        sb.Append("   - has Memo fields\n");
                    }
                    if ((fileHeader.TableFlags & DbaseTableHeader.DBaseTableFlags.Structural_CDX) !=0)
                    {
                        sb.Append("   - has CDX index\n");
                    }
                    if ((fileHeader.TableFlags & DbaseTableHeader.DBaseTableFlags.DBC) !=0)
                    {
                        sb.Append("   - is a database container\n");
                    }
                    var featuresDetected = sb.ToString();
                    
                    // When features were found, this warning replaces the plain confirmation.
                    // Answering Yes sets confirmedDeletion, so the user is not asked twice.
                    if (!string.IsNullOrEmpty(featuresDetected))
                    {
                        var message = string.Format("{0}\n\n{1}\n\n{2}\n{3}",
                                                        "Warning!",
                                                        "This DBF file already exists, and has one or more extended features:",
                                                        featuresDetected,
                                                        "If you continue overwriting it, all extended features will be lost. Do you want to overwrite it?");
                        var yesNo = MessageBox.Show(MainWindow, message, "Existing file has extended features",
                                                    MessageBoxButton.YesNo, MessageBoxImage.Warning);
                        if (yesNo != MessageBoxResult.Yes)
                        {
                            ApplicationMessage = "Export cancelled";
                            return false;
                        }
                        confirmedDeletion = true;
                    }
                }
            }
            #endregion

            if (!confirmedDeletion)
            {
                // Confirm file deletion
                var result = MessageBox.Show(MainWindow,
                                      "This DBF file already exists.\nDo you want to overwrite it?",
                                      "File already exists",
                                      MessageBoxButton.YesNo,
                                      MessageBoxImage.Warning);

                if (result != MessageBoxResult.Yes)
                {
                    ApplicationMessage = "Export cancelled";
                    return false;
                }
            }
            
            try
            {
                // The table file is deleted first, so if the memo deletion then fails, the table
                // is already gone.
                File.Delete(OutputFileName);
            }
            catch (Exception ex)
            {
                ApplicationMessage = "Export failed";
                MessageBox.Show(MainWindow,
                                string.Format("Cannot delete existing file: {0}\n\n{1}", OutputFileName, ex.Message),
                                "DBF file deletion failed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return false;
            }

            // The memo file is removed too, so no old memo remains beside the table about to be
            // written. A missing memo file is not an error.
            var memoFile = DataCommon.GetMemoFilename(OutputFileName);
            try
            {
                if (File.Exists(memoFile))
                {
                    File.Delete(memoFile);
                }
            }
            catch (Exception ex)
            {
                ApplicationMessage = "Export failed";
                MessageBox.Show(MainWindow,
                                string.Format("Cannot delete existing file: {0}\n\n{1}", memoFile, ex.Message),
                                "FPT file deletion failed",
                                MessageBoxButton.OK,
                                MessageBoxImage.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Showing up process dialog with appropriate messages
        /// </summary>
        private void StartProgressDialog()
        {
            // Any dialog left from an earlier run is closed first, so only one is open.
            StopProgressDialog();
            _progressDialog = (IProgressDialog)new ProgressDialog();
            _progressDialog.SetTitle("Export to DBF");
            // MainWindow's native handle becomes the dialog's parent.
            var handle = new System.Windows.Interop.WindowInteropHelper(MainWindow).Handle;
            // The NOCANCEL flag gives the dialog no Cancel button, so the export cannot be stopped
            // from it.
            _progressDialog.StartProgressDialog(handle, null,ProgressDialogOperationFlag.PDOPERATION_PROGFILL|ProgressDialogOperationFlag.PDOPERATION_NOTIME|ProgressDialogOperationFlag.PDOPERATION_AUTOTIME|ProgressDialogOperationFlag.PDOPERATION_NOCANCEL, IntPtr.Zero);
            _progressDialog.SetLine(1, "Writing data to file", false, IntPtr.Zero);
            _progressDialog.SetLine(2, OutputFileName, false, IntPtr.Zero);
        }

        /// <summary>
        /// Closes the progress dialog if it is shown
        /// </summary>
        private void StopProgressDialog()
        {
            if (_progressDialog != null)
            {
                _progressDialog.StopProgressDialog();
                _progressDialog = null;
            }
        }
        
        private bool RunExportCanExecute()
        {
            // Export is enabled only when a format is chosen, a file name is set, the range is
            // valid and at least one field is not skipped.
            return (SelectedExportFormat != null && !string.IsNullOrEmpty(OutputFileName) && !SourceRangeError && !TableFieldError);
        }

        private bool BrowseFilesCanExecute()
        {
            // The dialog needs the format's extension and filter.
            return (SelectedExportFormat != null);
        }

        private void BrowseFilesExecuted()
        {
            // The dialog offers the bare file name and starts in the output file's folder (the
            // current directory without one). OutputFileName changes only when the user saves.
            var fileName = string.IsNullOrEmpty(OutputFileName) ?
                            "untitled" : Path.ChangeExtension(Path.GetFileNameWithoutExtension(OutputFileName), SelectedExportFormat.DefaultExtension);
            // A relative name resolves against the current directory. The result only supplies the
            // initial folder.
            var fullName = Path.GetFullPath(string.IsNullOrEmpty(OutputFileName) ? fileName : OutputFileName);
            // Overwrite prompting is turned off here because DeleteExistingFile asks at export
            // time, including its extended-feature warning. Example: "C:\data\sales.dbf" opens in
            // "C:\data" with "sales.dbf" offered.
            var saveFile = new SaveFileDialog
                                {
                                    FileName = fileName,
                                    DefaultExt = SelectedExportFormat.DefaultExtension,
                                    Filter = SelectedExportFormat.Filter,
                                    InitialDirectory = Path.GetDirectoryName(fullName),
                                    RestoreDirectory = false,
                                    OverwritePrompt = false
                                };
            // ShowDialog returns bool?, so comparing with true excludes both false and null.
            if (saveFile.ShowDialog() == true) OutputFileName = saveFile.FileName;
        }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Settings are stored first, while formats, commands and the table are still
                    // in place.
                    StoreAppSettings();
                    _exportFormats.Clear();
                    BrowseFilesCommand = null;
                    RunExportCommand = null;
                    SelectWorksheetCommand = null;
                    _selectedExportFormat = null;
                    ReleaseDataTable();
                    if (NamedRanges != null)
                    {
                        NamedRanges.Clear();
                        NamedRanges = null;
                    }
                }

                // These are small reference so we'll free them out of the condition
                SourceRange = null;
                Worksheet = null;
                _application = null;
                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        /// Moves the full output path to the front of the recent list and sets OutputFileName to
        /// it. Example: [a, b, c] with output b gives [b, a, c]; when b is already first, nothing
        /// changes.
        /// </summary>
        private void AdjustRecentFiles()
        {
            if(string.IsNullOrEmpty(OutputFileName))
                return;

            string file = Path.GetFullPath(OutputFileName);

            // This front check ignores letter case.
            if (OutputFileNames.Count > 0 && OutputFileNames[0].Equals(file, StringComparison.InvariantCultureIgnoreCase))
                return;

            while (OutputFileNames.Contains(file))
            {
                OutputFileNames.Remove(file);
            }
            OutputFileNames.Insert(0, file);
            OutputFileName = file;

            // Caps the list at 20 entries by removing index 20 until the count is 20.
            while (OutputFileNames.Count > 20)
            {
                OutputFileNames.RemoveAt(20);
            }
        }

        private void ReadAppSettings()
        {
            // Nothing is read without an application reference.
            if (_application == null)
                return;

            using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                // Settings live in isolated storage per user and assembly; without the file, the
                // defaults from ApplySettings stay.
                if (!store.FileExists("RendaTro.Excel.DbfMate.AppSettingsExport.dat")) return;

                try
                {
                    using (IsolatedStorageFileStream isfStream = new IsolatedStorageFileStream("RendaTro.Excel.DbfMate.AppSettingsExport.dat", FileMode.Open, store))
                    using (StreamReader reader = new StreamReader(isfStream))
                    {
                        var serializedSettings = reader.ReadToEnd();
                        var appSettings = SerializationManager.DeserializeInstance<AppSettingsExport>(serializedSettings);

                        if (appSettings.SelectedExportFormat != null)
                        {
                            // Each setter runs with its side effects, so a restored format also
                            // rebuilds the field types and rewrites the extension.
                            SelectedExportFormat = ExportFormats.FirstOrDefault(f => f.Id == appSettings.SelectedExportFormat.Id);
                        }
                        if (appSettings.SelectedCodePageMark != null)
                        {
                            SelectedCodePageMark = CodePageMarks.FirstOrDefault(c => c.Id == appSettings.SelectedCodePageMark.Id);
                        }
                        if (appSettings.RecentFiles != null)
                        {
                            // Reversing the list and pushing each entry to the front rebuilds the
                            // stored order: [x, y, z] pushes z, then y, then x, ending as [x, y,
                            // z].
                            foreach (var file in appSettings.RecentFiles.ToArray().Reverse())
                            {
                                OutputFileName = file;
                                AdjustRecentFiles();
                            }
                        }
                        // Replaces the name the loop left behind with the saved one.
                        OutputFileName = appSettings.OutputFileName;
                        OpenOutputFile = appSettings.OpenOutputFile;

                        if (appSettings.MainWindowPosition != null)
                        {
                            appSettings.MainWindowPosition.ApplyToWindow(MainWindow);
                        }
                    }
                }
                catch (Exception)
                {
                    //do nothing
                }
            }
        }

        private void StoreAppSettings()
        {
            if (_application == null)
                return;

            try
            {
                using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
                {
                    // The old file is deleted because FileMode.CreateNew throws when the file
                    // exists.
                    if (store.FileExists("RendaTro.Excel.DbfMate.AppSettingsExport.dat"))
                    {
                        store.DeleteFile("RendaTro.Excel.DbfMate.AppSettingsExport.dat");
                    }
                    var appSettings = new AppSettingsExport(this);
                    var value = SerializationManager.SerializeInstance(appSettings);
                    using(var iso = new IsolatedStorageFileStream("RendaTro.Excel.DbfMate.AppSettingsExport.dat", FileMode.CreateNew, store))
                    using (var writer = new StreamWriter(iso))
                    {
                        writer.Write(value);
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
