/*
 * Backs the import window: it holds the chosen source file, code page, user field list, table
 * properties and preview rows, and three error flags that, with a non-null ProcessManager, decide
 * whether RunImportCommand can execute. Choosing a file through SelectSourceFileCommand assigns
 * SourceFilename, whose setter hands off to OnSourceFilenameSet. TableFields is built lazily from
 * ProcessManager.TableHeader, and each field's change events recompute TableFieldError.
 * PopulateDataPreview must build the grid columns before the rows, because rows are bound to
 * columns by position. Window placement is read from per-user isolated storage by ApplySettings
 * and written back when the object is disposed.
 */
using System;
using System.Collections.Generic;
using RendaTro.Excel.DbfMate.Data;
using System.IO;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Documents;
using RendaTro.Excel.DbfMate.Common;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace RendaTro.Excel.DbfMate.UI
{
    public partial class DataImportViewModel: BaseViewModel, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Set at the end of Dispose(bool) so that a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// Stays null until TableFields is first read with a loaded header. It then holds only the
        /// non-system fields, each with OnTableFieldPropertyChanged attached.
        /// </summary>
        private ObservableCollection<DbaseField> _tableFields;
        private string _sourceFilename;
        private string _applicationMessage;
        private string _applicationMessageExtended;
        private string _targetAddressStr;
        /// <summary>
        /// While this is null, ReadAppSettings and StoreAppSettings return without touching
        /// isolated storage.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application _application;
        private bool _targetAddressError;
        private bool _sourceFileError;
        private CodePageMark _selectedCodePageMark;
        /// <summary>
        /// Preview rows. Each inner list holds one record's cell values in grid-column order, so
        /// the binding "[i]" set in PopulateDataPreviewData reads column i.
        /// </summary>
        private List<List<object>> _previewData;
        private int _previewIndexSelected;
        private bool _tableFieldError;
        private string _selectedMainTab;
        /// <summary>
        /// The grid passed to PopulateDataPreview. The preview helpers write columns and
        /// ItemsSource into it, and ClearDataPreview and Dispose drop it.
        /// </summary>
        private DataGrid _previewGrid; 
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="DataImportViewModel"/> class.
        /// </summary>
        /// <param name="application">The Excel application to import into.</param>
        /// <param name="mainWindow">The import window.</param>
        public DataImportViewModel(Microsoft.Office.Interop.Excel.Application application, DataImportWindow mainWindow)
        {
            _application = application;
            MainWindow = mainWindow;
            TableProperties = new ObservableCollection<TablePropertyDisplay>();
            SourceFileError = true;
            // The import starts at the active cell; without one there is no target.
            if (_application.ActiveCell != null)
                _targetAddressStr = _application.ActiveCell.Address;
            else
                TargetAddressError = true;
            ApplySettings();
            ConfigureCommands();
        }

        #endregion

        #region Public properties
        /// <summary>
        /// Gets primary processing manager.
        /// </summary>
        /// <value>The process manager.</value>
        public ImportManager ProcessManager { get; private set; }
        /// <summary>
        /// Gets or sets name of currently selected tab item.
        /// </summary>
        public string SelectedMainTab
        {
            get { return _selectedMainTab; }
            set
            {
                // Skips the change notification when the same tab name is assigned again.
                if (_selectedMainTab == value)
                    return;

                _selectedMainTab = value;

                OnPropertyChanged("SelectedMainTab");
            }
        }

        /// <summary>
        /// Gets or sets currently selected record index in data preview.
        /// </summary>
        public int PreviewIndexSelected
        {
            get { return _previewIndexSelected; }
            set
            {
                // No equality check: both notifications fire on every assignment, and
                // PreviewRecordSelected is raised too because it is derived from this index.
                _previewIndexSelected = value;
                OnPropertyChanged("PreviewIndexSelected");
                OnPropertyChanged("PreviewRecordSelected");
            }
        }
        /// <summary>
        /// Gets currently selected record (display purposes only).
        /// </summary>
        public int PreviewRecordSelected { get { return _previewIndexSelected + 1; } }

        /// <summary>
        /// Gets or sets value indicating if source file is in error state (selection error, not exists etc.).
        /// </summary>
        /// <value><c>true</c> if error; otherwise, <c>false</c>.</value>
        public bool SourceFileError
        {
            get { return _sourceFileError; }
            set
            {
                // Raises a change notification even when the value is unchanged, as do the other
                // error-flag setters.
                _sourceFileError = value;
                OnPropertyChanged("SourceFileError");
            }
        }
        /// <summary>
        /// Gets or sets value indicating if target address is in error state (wrong address, address inaccessible etc.).
        /// </summary>
        /// <value><c>true</c> if error; otherwise, <c>false</c>.</value>
        public bool TargetAddressError
        {
            get { return _targetAddressError; }
            set
            {
                _targetAddressError = value;
                OnPropertyChanged("TargetAddressError");
            }
        }
        /// <summary>
        /// Gets or sets value indicating all of the target fields are skipped for export (no target fields selected at all).
        /// </summary>
        /// <value><c>true</c> if error; otherwise, <c>false</c>.</value>
        public bool TableFieldError
        {
            get { return _tableFieldError; }
            set
            {
                _tableFieldError = value;
                OnPropertyChanged("TableFieldError");
            }
        }

        /// <summary>
        /// Gets or sets application message.
        /// </summary>
        /// <value>The application message.</value>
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
        /// Gets or sets extended application message.
        /// </summary>
        /// <value>The application message extended.</value>
        public string ApplicationMessageExtended
        {
            get { return _applicationMessageExtended; }
            set
            {
                _applicationMessageExtended = value;
                OnPropertyChanged("ApplicationMessageExtended");
            }
        }
        /// <summary>
        /// Gets or sets source filename to be imported from.
        /// </summary>
        /// <value>The source filename.</value>
        public string SourceFilename
        {
            get { return _sourceFilename; }
            set
            {
                // The field is assigned before OnSourceFilenameSet runs, so that handler already
                // sees the new name through the property.
                _sourceFilename = value;

                OnSourceFilenameSet();
            }
        }
        /// <summary>
        /// Gets the target address.
        /// </summary>
        public string TargetAddressStr
        {
            // Set once by the constructor from the active cell.
            get { return _targetAddressStr; }
        }
        /// <summary>
        /// Sets the application message.
        /// </summary>
        /// <param name="msg">The message.</param>
        /// <param name="extended">The message extended.</param>
        private void SetApplicationMessage(string msg = "", string extended = "")
        {
            // Both parameters default to empty strings, so calling this with no arguments clears
            // both messages.
            ApplicationMessage = msg;
            ApplicationMessageExtended = extended;
        }

        /// <summary>
        /// Opens the newly chosen source file: clears the preview, fields and messages, loads the
        /// table header and shows its properties, or marks the source file as in error.
        /// </summary>
        private void OnSourceFilenameSet()
        {
            ClearDataPreview();
            ClearTableFields();
            TableProperties.Clear();
            SetApplicationMessage();
            if (ProcessManager != null)
                ProcessManager.Dispose();
            ProcessManager = new ImportManager(_application);
            try
            {
                ProcessManager.OpenFile(_sourceFilename);
                SourceFilenameCompact = Path.GetFileName(_sourceFilename);
                SelectedCodePageMark = CodePageMarks.FirstOrDefault(c => c.Id == ProcessManager.TableHeader.CodePage.Id);
                PopulateTableProperties();
                SourceFileError = false;
            }
            catch (Exception ex)
            {
                SourceFileError = true;
                SetApplicationMessage("Cannot read the source file", ex.Message);
            }
            OnPropertyChanged("SourceFilename");
            OnPropertyChanged("SourceFilenameCompact");
            OnPropertyChanged("TableFields");
            OnPropertyChanged("TargetRangeDimensionStr");
        }

        /// <summary>
        /// Populates the table properties, Properties section in Table tab.
        /// </summary>
        private void PopulateTableProperties()
        {
            // Dates in the property list use the long-date pattern of the manager's culture, not
            // the UI thread's culture.
            var formatInfo = this.ProcessManager.CurrentCulture.DateTimeFormat;

            // Clearing first means a repeated call replaces the list instead of appending a second
            // set of rows.
            this.TableProperties.Clear();

            this.TableProperties.Add(new TablePropertyDisplay("Source path", Path.GetDirectoryName(_sourceFilename)));
            this.TableProperties.Add(new TablePropertyDisplay("Database", this.ProcessManager.TableHeader.DataBaseContainerPath));
            this.TableProperties.Add(new TablePropertyDisplay("Source table", Path.GetFileName(_sourceFilename)));
            this.TableProperties.Add(new TablePropertyDisplay("Format", DataCommon.DbaseFiletypeName(this.ProcessManager.TableHeader.FileType)));
            this.TableProperties.Add(new TablePropertyDisplay("Last update", this.ProcessManager.TableHeader.LastUpdate.ToString(formatInfo.LongDatePattern)));
            // Counts use the "#,##0" format: group separators and no decimals, e.g. 12345 becomes
            // "12,345" under an English culture.
            this.TableProperties.Add(new TablePropertyDisplay("Record count", this.ProcessManager.TableHeader.RecordCount.ToString("#,##0")));
            this.TableProperties.Add(new TablePropertyDisplay("Field count", this.ProcessManager.TableHeader.FieldSubrecords.Count.ToString("#,##0")));
            this.TableProperties.Add(new TablePropertyDisplay("Code page", this.ProcessManager.TableHeader.CodePage.Name));
            this.TableProperties.Add(new TablePropertyDisplay("Record size, bytes", this.ProcessManager.TableHeader.RecordSize.ToString("#,##0")));
            this.TableProperties.Add(new TablePropertyDisplay("Header size, bytes", this.ProcessManager.TableHeader.HeaderSize.ToString("#,##0")));

            // Estimated size is RecordCount × RecordSize + HeaderSize, e.g. 1,000 records of 120
            // bytes with a 289-byte header gives 120,289 bytes.
            var filesize = this.ProcessManager.TableHeader.RecordCount * this.ProcessManager.TableHeader.RecordSize
                         + this.ProcessManager.TableHeader.HeaderSize;

            this.TableProperties.Add(new TablePropertyDisplay("Estim. filesize, bytes", filesize.ToString("#,##0")));
            OnPropertyChanged("TableProperties");
        }

        /// <summary>
        /// Gets source filename without path (file name only).
        /// </summary>
        public string SourceFilenameCompact { get; private set; }
        /// <summary>
        /// Gets display message for target range dimensions.
        /// </summary>
        public string TargetRangeDimensionStr
        {
            get
            {
                // With no manager or no header loaded, the text reads "0 columns x 0 rows".
                if (ProcessManager == null || ProcessManager.TableHeader == null)
                    return string.Format("{0} columns x {1} rows", 0, 0);

                // Counts every field subrecord not marked skipped, e.g. 5 fields with 1 skipped
                // and 200 records gives "4 columns x 200 rows".
                return string.Format("{0} columns x {1} rows", ProcessManager.TableHeader.FieldSubrecords.Count(f => !f.IsSkipped), ProcessManager.TableHeader.RecordCount);
            }

        }
        /// <summary>
        /// Gets the code page record collection.
        /// </summary>
        public IEnumerable<CodePageMark> CodePageMarks
        {
            get
            {
                // Re-filtered on every read and hides marks flagged IsInvalid, so the picker
                // offers only valid code pages.
                return DataCommon.CodePageMarks.Where(p => p.IsInvalid == false);
            }
        }
        /// <summary>
        /// Gets or sets selected code page record.
        /// </summary>
        public CodePageMark SelectedCodePageMark
        {
            get { return _selectedCodePageMark; }
            set
            {
                // The selection is stored even when no header is loaded; only the write-through to
                // the header is skipped.
                _selectedCodePageMark = value;

                // save new selection
                if (_selectedCodePageMark != null && ProcessManager.TableHeader != null)
                {
                    // The header receives a new CodePageMark built from the selection, not the
                    // list item itself.
                    ProcessManager.TableHeader.CodePage = new CodePageMark(_selectedCodePageMark);
                }

                OnPropertyChanged("SelectedCodePageMark");
            }
        }
        /// <summary>
        /// Gets table properties list.
        /// </summary>
        public ObservableCollection<TablePropertyDisplay> TableProperties { get; private set; }
        /// <summary>
        /// Gets table fields collection.
        /// </summary>
        public ObservableCollection<DbaseField> TableFields
        {
            get
            {
                // The lazy build runs only while the collection is null and a header is loaded, so
                // reads before a file is opened return null.
                if (_tableFields == null && ProcessManager != null && ProcessManager.TableHeader != null)
                    PopulateTableFields();

                return _tableFields;
            }
        }
        private void OnTableFieldPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to IsDisabled triggers the recheck; other field property changes are
            // ignored.
            switch (e.PropertyName)
            {
                case "IsDisabled":
                    // Recomputes TableFieldError as "every field is skipped" over TableFields.
                    OnTableFieldStateChanged(); break;
            }
        }
        /// <summary>
        /// Monitors if all of the fields are marked to skip. 
        /// Sets <see cref="TableFieldError"/> accordingly.
        /// This means no fields have been selected for export. 
        /// </summary>
        private void OnTableFieldStateChanged()
        {
            // check for all of the fields disabled error
            TableFieldError = TableFields.All(f => f.IsSkipped);
        }

        #endregion

        #region Commands definitions

        /// <summary>
        /// Gets or sets the run command responsible for executing the main application logic.
        /// </summary>
        /// <value>The run command.</value>
        public RootedCommandBase RunImportCommand { get; set; }
        /// <summary>
        /// Gets or sets the select source file command.
        /// </summary>
        /// <value>The select source file command.</value>
        public RootedCommandBase SelectSourceFileCommand { get; set; } 
        #endregion

        #region Methods

        /// <summary>
        /// Restores the application settings to known state (window position etc.)
        /// </summary>
        private void ApplySettings()
        {
            // Applies only the window placement read by ReadAppSettings.
            ReadAppSettings();
        }
        /// <summary>
        /// Reads the app settings using ISO store mechanics for user/company specific data storage.
        /// </summary>
        private void ReadAppSettings()
        {
            // exit if there is no application
            if (_application == null)
                return;

            // The store is scoped to the current user and this assembly, so each user keeps
            // separate settings.
            using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                // exit if no saved settings
                if (!store.FileExists("RendaTro.Excel.DbfMate.AppSettingsImport.dat"))
                    return;

                // Any failure while reading or deserializing is swallowed, and the window keeps its
                // current placement.
                try
                {
                    using (var stream = new IsolatedStorageFileStream("RendaTro.Excel.DbfMate.AppSettingsImport.dat", FileMode.Open, store))
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            var serializedSettings = reader.ReadToEnd();

                            var appSettings = SerializationManager.DeserializeInstance<AppSettingsImport>(serializedSettings);

                            // Only the saved window position is applied here; the other fields of
                            // AppSettingsImport are not read.
                            if (appSettings.MainWindowPosition != null)
                            {
                                appSettings.MainWindowPosition.ApplyToWindow(MainWindow);
                            }
                        }
                    }

                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Stores the application settings in user/company specific data storage.
        /// </summary>
        private void StoreAppSettings()
        {
            // don't save this if there is no application
            if (_application == null)
                return;

            using (var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Assembly, null, null))
            {
                // The old file is deleted first because FileMode.CreateNew below throws if the file
                // already exists.
                if (store.FileExists("RendaTro.Excel.DbfMate.AppSettingsImport.dat"))
                    store.DeleteFile("RendaTro.Excel.DbfMate.AppSettingsImport.dat");

                // The settings object is built from this view model's current state.
                var settings = new AppSettingsImport(this);

                var serializedSettings = SerializationManager.SerializeInstance(settings);

                using (var stream = new IsolatedStorageFileStream("RendaTro.Excel.DbfMate.AppSettingsImport.dat", FileMode.CreateNew, store))
                {
                    using (var writer = new StreamWriter(stream))
                    {
                        writer.Write(serializedSettings);
                    }
                }
            }
        }
        /// <summary>
        /// Configures application commands. Wiring to appropriate methods including command validation.
        /// </summary>
        private void ConfigureCommands()
        {
            // Each command pairs an execute method with a can-execute check from this class.
            RunImportCommand = new RootedCommandBase(RunImportExecute, RunImportCanExecute);
            SelectSourceFileCommand = new RootedCommandBase(SelectSourceFileCommandExecute, SelectSourceFileCommandCanExecute);
        }

        /// <summary>
        /// Determines if <see cref="SelectSourceFileCommand"/> can be now executed on current data context.
        /// </summary>
        /// <returns><c>true</c> on success; otherwise <c>false</c>.</returns>
        private bool SelectSourceFileCommandCanExecute()
        {
            // Enabled only when a tab is selected and its name is not "Preview", compared
            // case-insensitively. A null or empty tab name disables the command.
            return !string.IsNullOrEmpty(SelectedMainTab) && !SelectedMainTab.Equals("Preview", StringComparison.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Executes <see cref="SelectSourceFileCommand"/>.
        /// </summary>
        private void SelectSourceFileCommandExecute()
        {
            // File.Exists returns false for a null or empty path, so a cancelled dialog or missing
            // file leaves SourceFilename unchanged.
            var sourceFilename = UICommon.OpenSourceFile();

            // nothing found
            if (!File.Exists(sourceFilename))
            {
                return;
            }

            // Goes through the property so that OnSourceFilenameSet runs for the new file.
            SourceFilename = sourceFilename;
        }

        /// <summary>
        /// Executes <see cref="RunImportCommand"/>.
        /// </summary>
        private void RunImportExecute()
        {
            try
            {
                // An exception from the import is shown as its type and message in a box owned by
                // MainWindow and is not rethrown.
                ProcessManager.CompleteDbfImport();
            }
            catch (Exception exc)
            {
                MessageBox.Show(MainWindow, string.Format("{0}\n{1}", exc.GetType(), exc.Message), "Import Exception", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }

        /// <summary>
        /// Determines if <see cref="RunImportCommand"/> can be now executed on current data context.
        /// </summary>
        /// <returns><c>true</c> on success; otherwise <c>false</c>.</returns>
        private bool RunImportCanExecute()
        {
            // Import is allowed only with a manager present and none of the three error flags set.
            return ProcessManager != null && !TargetAddressError && !SourceFileError && !TableFieldError;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The finalizer is suppressed because Dispose(true) has already released everything.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Settings are written first, before the managed objects below are released.
                    StoreAppSettings();

                    // clear objects
                    if (_previewData != null)
                    {
                        _previewData.Clear();
                        _previewData = null;
                    }

                    _selectedCodePageMark = null;

                    if (ProcessManager != null)
                    {
                        // The manager is disposed and its reference nulled, so later reads of
                        // ProcessManager see null.
                        ProcessManager.Dispose();
                        ProcessManager = null;
                    }

                    // Detaches the field change handlers before the collection is dropped.
                    ClearTableFields();

                    if (TableProperties != null)
                    {
                        TableProperties.Clear();
                        TableProperties = null;
                    }

                    _previewGrid = null;
                }

                // The application reference is cleared whether or not disposing is true. _disposed
                // then blocks any repeat of this block.
                _application = null;

                _disposed = true;
            }
        }

        #endregion

        /// <summary>
        ///   Populates the table fields collection.
        /// </summary>
        private void PopulateTableFields()
        {
            // Old fields are unhooked first, so a rebuilt list never leaves stale handlers on
            // previous field objects.
            ClearTableFields();

            // populate user/visible fields
            _tableFields = new ObservableCollection<DbaseField>(ProcessManager.TableHeader.FieldSubrecords.Where(f => !f.IsSystem));

            // Each visible field reports its changes back so that TableFieldError stays current.
            foreach (var field in _tableFields)
            {
                field.PropertyChanged += OnTableFieldPropertyChanged;
            }

            // Sets the initial error state. All returns true on an empty collection, so a table
            // with no user fields starts with the import disabled.
            OnTableFieldStateChanged();
        }
        /// <summary>
        /// Clears the table fields collection.
        /// </summary>
        private void ClearTableFields()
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
        }

        /// <summary>
        /// Clears the data preview grid and resets the preview state.
        /// </summary>
        private void ClearDataPreview()
        {
            // Does nothing when no preview grid has been attached.
            if (_previewGrid == null)
                return;

            // Removes the grid's columns and data source, drops the grid reference, and resets the
            // selection and the manager's imported-record count to zero.
            _previewGrid.Columns.Clear();
            _previewGrid.ItemsSource = null;

            if (_previewData != null)
                _previewData.Clear();

            _previewGrid = null;
            PreviewIndexSelected = 0;
            ProcessManager.RecordsImported = 0;
        }

        /// <summary>
        /// Populates the data preview grid with data.
        /// </summary>
        /// <param name="dataGrid">The target <see cref="DataGrid"/>.</param>
        public void PopulateDataPreview(DataGrid dataGrid)
        {
            // The grid is kept for the helpers. Headers are built before data because the data
            // step binds columns to row positions by index.
            _previewGrid = dataGrid;
            PopulateDataPreviewHeaders();
            PopulateDataPreviewData();
        }
        private void PopulateDataPreviewHeaders()
        {
            // Columns are rebuilt on every call, so a changed skip selection shows new columns.
            _previewGrid.Columns.Clear();

            // The as-cast yields null if the grid has no "WordWrapStyle" resource. Wrapped columns
            // then get a null ElementStyle.
            var lineBreakStyle = _previewGrid.Resources["WordWrapStyle"] as Style;

            // One column per non-skipped user field, in TableFields order. PopulateDataPreviewData
            // relies on that order.
            foreach (var field in TableFields.Where(f => !f.IsSkipped))
            {
                // The leading underscore is consumed by the header as an access-key marker, so
                // underscores inside the field name display as written.
                var gridColumnTextBox = new DataGridTextColumn()
                {
                    Header = string.Format("_{0}", field.FieldLongName.Trim()),
                };

                // Character, blob and varchar columns wrap text, and memo columns also get a fixed
                // width. Every other type keeps the default column settings.
                switch (field.FieldType)
                {
                    case DataCommon.FieldType.C://   67, // C, individual character or memo file block numbers
                    case DataCommon.FieldType.Q://   81, // Q? blob
                    case DataCommon.FieldType.V://   86: // V - varchar
                        gridColumnTextBox.ElementStyle = lineBreakStyle;
                        break;
                    case DataCommon.FieldType.M://   77: // M – memo file block number
                        // Memo columns are fixed at 140 device-independent units, so long memo
                        // text wraps instead of widening the grid.
                        gridColumnTextBox.Width = new DataGridLength(140);
                        gridColumnTextBox.ElementStyle = lineBreakStyle;
                        break;
                    case DataCommon.FieldType.B://    66: // B – Binary double
                        break;
                    case DataCommon.FieldType.D://    68: // D – Date (YYYYYMMDD)
                        break;
                    case DataCommon.FieldType.E://    69: // E – Double? 
                        //8 byte IEEE double, or blob field ?
                        break;
                    case DataCommon.FieldType.F://    70: // Float
                        //<- Double? (not certain; 20 length, 17 dec)
                        break;
                    case DataCommon.FieldType.G://    71: // G – ole field block number
                        break;
                    case DataCommon.FieldType.H://    72: // H – dBase12?/FoxPro 127
                        //single-byte unsigned Integer, from 1 to 255
                        break;
                    case DataCommon.FieldType.I://   73: // I – Integer
                        break;
                    case DataCommon.FieldType.J://    74: // J – dBase12?/FoxPro 129
                        //32-bit Integer (may be different from the endienness used elsewhere in .DBF)
                        break;
                    case DataCommon.FieldType.K://    75
                        break;
                    case DataCommon.FieldType.L://    76: // L – logical ?, bool: 1 byte - [ T t F f Y y N n ? 0x20 ]
                        break;
                    case DataCommon.FieldType.N://    78: // Numeric – up to 18 bytes, fixed/floating
                        break;
                    case DataCommon.FieldType.O://    79: // O – dBase12?/FoxPro 126
                        break;
                    case DataCommon.FieldType.P://   80: // P – dBaseIV? ole field? / FoxPro 130
                        // picture
                        break;
                    case DataCommon.FieldType.R://   82: // R - dBaseIII PLUS Record deleted?
                        break;
                    case DataCommon.FieldType.S://   83: // S “The number stored on 7 bytes. The 8-th for reservation.”
                        break;
                    case DataCommon.FieldType.T://   84: // Date (YYYYMMDDHHMMSS)?
                        break;
                    case DataCommon.FieldType.T3:
                        break;
                    case DataCommon.FieldType.Y://   89: // Y: Fixed point real number (FoxPro VFP 8.0 ?)
                        break;
                }

                _previewGrid.Columns.Add(gridColumnTextBox);
            }
        }
        private void PopulateDataPreviewData()
        {
            // The row list is created once and then reused across refreshes.
            if (_previewData == null)
                _previewData = new List<List<object>>();

            // clear current source
            _previewGrid.ItemsSource = null;
            // The grid's source is detached before the list is cleared, so the grid never shows a
            // half-emptied list.
            _previewData.Clear();

            // ProcessManager.DataArray is read below, after this call, as a two-dimensional object
            // array.
            ProcessManager.ImportDataRecords(false);


            // Binds column i to index i of each row list, e.g. the binding "[2]" reads a row's
            // third cell. The bound is recounted on each pass.
            for (var i = 0; i < TableFields.Count(f => !f.IsSkipped); i++)
            {
                // The as-cast leaves any column that is not a DataGridTextColumn unbound.
                var textColumn = _previewGrid.Columns[i] as DataGridTextColumn;

                if (textColumn != null)
                    textColumn.Binding = new Binding(string.Format("[{0}]", i));
            }

            // Each index along DataArray's first dimension becomes one list in _previewData, so
            // rows in the grid follow the array's first dimension.
            for (var i = 0; i < ((object[,])ProcessManager.DataArray).GetLength(0); i++)
            {
                _previewData.Add(((object[,])ProcessManager.DataArray).Slice(i).ToList());
            }

            // The source is assigned only after all rows are added, because a plain List raises no
            // change notifications.
            _previewGrid.ItemsSource = _previewData;
        }
    }
}
