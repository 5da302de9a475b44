/*
 * Declares late-bound COM interfaces for driving Excel through IDispatch, with each member bound
 * by its DispId. A caller goes from an _Application object to Workbooks and adds a Workbook. It
 * reads a sheet from Sheets by index, casts the returned IDispatch object to Worksheet, and reads
 * or writes cells through the Range indexer on Cells. Names defines workbook names. SaveAs and
 * Close finish a workbook before Quit ends the application. Settings such as SheetsInNewWorkbook
 * and DisplayAlerts affect later calls, so they are set before Add, SaveAs or Close.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// Интерфейсы вызываются через IDispatch по DispId: таблицы vtable здесь описаны не полностью.
namespace Microsoft.Office.Interop.Excel
{
	/// <summary>
	/// Passed as the AccessMode argument of Workbook.SaveAs; only the numeric values reach Excel,
	/// so they must stay 1, 2 and 3 whatever the declaration order.
	/// </summary>
	public enum XlSaveAsAccessMode
	{
		xlExclusive = 3,
		xlNoChange = 1,
		xlShared = 2
	}
	/// <summary>
	/// The Guid selects the Excel interface and InterfaceIsIDispatch sends every call through
	/// IDispatch::Invoke; inheriting IEnumerable lets foreach walk the range through the COM
	/// enumerator.
	/// </summary>
	[ComImport]
	[Guid("00020846-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Range : IEnumerable
	{
		/// <summary>
		/// DispId 0 is the default member, so Cells[row, column] maps to Excel's default item;
		/// Excel counts rows and columns from 1, so [1, 1] is the top-left cell.
		/// </summary>
		[IndexerName("_Default")]
		[DispId(0)]
		object this[[Optional][In][MarshalAs(UnmanagedType.Struct)] object RowIndex, [Optional][In][MarshalAs(UnmanagedType.Struct)] object ColumnIndex]
		{
			// The result arrives as a VARIANT and is unpacked into object, so callers cast or
			// inspect it themselves.
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.Struct)]
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			// The assigned value is packed into a VARIANT, so it must be a type COM can carry,
			// such as a string, number, bool or DateTime.
			[DispId(0)]
			[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			[param: Optional]
			[param: MarshalAs(UnmanagedType.Struct)]
			set;
		}
	}
	[ComImport]
	[DefaultMember("_Default")]
	[Guid("000208DB-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Workbooks : IEnumerable
	{
		/// <summary>
		/// LCIDConversion(1) makes the runtime insert the thread's locale ID as the second
		/// unmanaged argument, after Template; leaving Template out asks Excel for a new blank
		/// workbook.
		/// </summary>
		[DispId(181)]
		[LCIDConversion(1)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Workbook Add([Optional][In][MarshalAs(UnmanagedType.Struct)] object Template);

		/// <summary>
		/// LCIDConversion(0) puts the locale ID first, and it is the only unmanaged argument here;
		/// DispId 277 also names Workbook.Close, which works because DispIds are scoped per
		/// interface.
		/// </summary>
		[LCIDConversion(0)]
		[DispId(277)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Close();
	}
	[ComImport]
	[Guid("000208DA-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Workbook
	{
		/// <summary>
		/// The indexer of this collection returns untyped IDispatch objects that callers cast to
		/// Worksheet.
		/// </summary>
		[DispId(485)]
		Sheets Sheets
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(485)]
			get;
		}
		[DispId(442)]
		Names Names
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(442)]
			get;
		}
		/// <summary>
		/// Every argument except AccessMode travels as an optional VARIANT; AccessMode is a typed
		/// enum that defaults to xlNoChange through DefaultParameterValue.
		/// </summary>
		[DispId(1925)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SaveAs([Optional][In][MarshalAs(UnmanagedType.Struct)] object Filename, [Optional][In][MarshalAs(UnmanagedType.Struct)] object FileFormat, [Optional][In][MarshalAs(UnmanagedType.Struct)] object Password, [Optional][In][MarshalAs(UnmanagedType.Struct)] object WriteResPassword, [Optional][In][MarshalAs(UnmanagedType.Struct)] object ReadOnlyRecommended, [Optional][In][MarshalAs(UnmanagedType.Struct)] object CreateBackup, [Optional][In][DefaultParameterValue(XlSaveAsAccessMode.xlNoChange)] XlSaveAsAccessMode AccessMode, [Optional][In][MarshalAs(UnmanagedType.Struct)] object ConflictResolution, [Optional][In][MarshalAs(UnmanagedType.Struct)] object AddToMru, [Optional][In][MarshalAs(UnmanagedType.Struct)] object TextCodepage, [Optional][In][MarshalAs(UnmanagedType.Struct)] object TextVisualLayout, [Optional][In][MarshalAs(UnmanagedType.Struct)] object Local);

		/// <summary>
		/// SaveChanges, Filename and RouteWorkbook are optional VARIANTs; a false SaveChanges
		/// closes without saving edits.
		/// </summary>
		[DispId(277)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Close([Optional][In][MarshalAs(UnmanagedType.Struct)] object SaveChanges, [Optional][In][MarshalAs(UnmanagedType.Struct)] object Filename, [Optional][In][MarshalAs(UnmanagedType.Struct)] object RouteWorkbook);
	}
	[ComImport]
	[Guid("000208D8-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Worksheet
	{
		/// <summary>
		/// The sheet tab name, marshalled as a BSTR in both directions.
		/// </summary>
		[DispId(110)]
		string Name
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(110)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(110)]
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		/// <summary>
		/// A Range over every cell of the sheet, addressed through the Range indexer.
		/// </summary>
		[DispId(238)]
		Range Cells
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(238)]
			get;
		}
	}
	[ComImport]
	[DefaultMember("_Default")]
	[Guid("000208B8-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Names : IEnumerable
	{
		/// <summary>
		/// Name and RefersTo are the arguments usually given, for example a name plus a formula
		/// such as "=Sheet1!$A$1"; the rest stay optional VARIANTs.
		/// </summary>
		[DispId(181)]
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Name Add([In][Optional][MarshalAs(UnmanagedType.Struct)] object Name, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RefersTo, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)] object MacroType, [In][Optional][MarshalAs(UnmanagedType.Struct)] object ShortcutKey, [In][Optional][MarshalAs(UnmanagedType.Struct)] object Category, [In][Optional][MarshalAs(UnmanagedType.Struct)] object NameLocal, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RefersToLocal, [In][Optional][MarshalAs(UnmanagedType.Struct)] object CategoryLocal, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RefersToR1C1, [In][Optional][MarshalAs(UnmanagedType.Struct)] object RefersToR1C1Local);

		/// <summary>
		/// Looks up an existing name by Index, IndexLocal or RefersTo.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(0)]
		[return: MarshalAs(UnmanagedType.Interface)]
		Name _Default([Optional][In][MarshalAs(UnmanagedType.Struct)] object Index, [Optional][In][MarshalAs(UnmanagedType.Struct)] object IndexLocal, [Optional][In][MarshalAs(UnmanagedType.Struct)] object RefersTo);
	}
		[ComImport]
		[DefaultMember("_Default")]
		[Guid("000208B9-0000-0000-C000-000000000046")]
		[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
		public interface Name
		{
			[DispId(0)]
			string _Default
			{
				[DispId(0)]
				[return: MarshalAs(UnmanagedType.BStr)]
				[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
				get;
			}

		}
	[ComImport]
	[DefaultMember("_Default")]
	[Guid("000208D5-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _Application
	{
		[DispId(572)]
		Workbooks Workbooks
		{
			[return: MarshalAs(UnmanagedType.Interface)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(572)]
			get;
		}
		[DispId(0)]
		string _Default
		{
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(0)]
			get;
		}
		/// <summary>
		/// While this is false, Excel skips its confirmation prompts, so SaveAs or Close do not
		/// stop on a dialog during automation.
		/// </summary>
		[DispId(343)]
		bool DisplayAlerts
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(343)]
			[LCIDConversion(0)]
			get;
			[DispId(343)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[LCIDConversion(0)]
			[param: In]
			set;
		}
		[DispId(302)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void Quit();
		/// <summary>
		/// The number of sheets that Workbooks.Add creates in a new blank workbook; set it before
		/// Add for it to take effect.
		/// </summary>
		[DispId(993)]
		int SheetsInNewWorkbook
		{
			[LCIDConversion(0)]
			[DispId(993)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(993)]
			[param: In]
			[LCIDConversion(0)]
			set;
		}
		[DispId(558)]
		bool Visible
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(558)]
			[LCIDConversion(0)]
			get;
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[param: In]
			[DispId(558)]
			[LCIDConversion(0)]
			set;
		}

	}
	[ComImport]
	[Guid("000208D7-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface Sheets : IEnumerable
	{
		/// <summary>
		/// Index may be a 1-based position or a sheet name; the result is marshalled as IDispatch,
		/// so it needs a cast to Worksheet.
		/// </summary>
		[IndexerName("_Default")]
		[DispId(0)]
		object this[[In][MarshalAs(UnmanagedType.Struct)] object Index]
		{
			[return: MarshalAs(UnmanagedType.IDispatch)]
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

	}
}
