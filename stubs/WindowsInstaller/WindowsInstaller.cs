// Stand-in for the COM type library WindowsInstaller (Windows Installer automation, msi.dll): the dispatch
// interfaces Installer, Database, View and Record and the MsiColumnInfo enum. The object is created late-bound from
// its ProgID ("WindowsInstaller.Installer"); a call on these interfaces goes through the object's IDispatch by
// member name, so it reaches the real Windows Installer on Windows.
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
    /// <summary>
    /// Which column information <see cref="View"/> returns.
    /// </summary>
    public enum MsiColumnInfo
    {
        /// <summary>Column names.</summary>
        msiColumnInfoNames = 0
    }

    /// <summary>
    /// The Windows Installer automation object (ProgID WindowsInstaller.Installer).
    /// </summary>
    [ComImport, Guid("000C1090-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Installer
    {
        /// <summary>Opens an installer database (an .msi file); <paramref name="OpenMode"/> 0 is read-only.</summary>
        Database OpenDatabase(string DatabasePath, object OpenMode);
    }

    /// <summary>
    /// An open installer database.
    /// </summary>
    [ComImport, Guid("000C109D-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Database
    {
        /// <summary>Prepares an SQL query on the database.</summary>
        View OpenView(string Sql);
    }

    /// <summary>
    /// A query on an installer database.
    /// </summary>
    [ComImport, Guid("000C109C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface View
    {
        /// <summary>Runs the query, with its parameters or null.</summary>
        void Execute(Record Params);

        /// <summary>Returns the next row, or null after the last.</summary>
        Record Fetch();

        /// <summary>Ends the query.</summary>
        void Close();

        /// <summary>Gets the names or types of the query's columns as a record.</summary>
        [IndexerName("ColumnInfo")]
        Record this[MsiColumnInfo Info] { get; }
    }

    /// <summary>
    /// A row of fields (numbered from 1).
    /// </summary>
    [ComImport, Guid("000C1093-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Record
    {
        /// <summary>Gets the text of a field.</summary>
        [IndexerName("StringData")]
        string this[int Field] { get; }

        /// <summary>Gets the number of fields.</summary>
        int FieldCount { get; }
    }
}
