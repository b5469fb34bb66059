/*
 * Adapter methods that take untyped object arguments, cast each one to a concrete type and forward
 * to one member of a project, screen, user, report, database, JSON, mail or LINQ expression API.
 * The result comes back as object or as a primitive. None of the methods keep fields of their own
 * or check their arguments, so an argument of the wrong type throws InvalidCastException at the
 * cast. A null target throws NullReferenceException on instance calls, while static targets get
 * the null as passed. Several groups only make sense together: the ADO.NET helpers build a
 * command, adapter and parameters before a fill, and the Expression helpers assemble one tree node
 * by node.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DataLoggerColumnListControl;
using DataReader;
using DataReader.Helpers;
using DataReader.SchemaInfo;
using DevExpress.AspNetCore.Reporting;
using DevExpress.Data.Filtering;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.UI;
using DevExpress.Xpo.DB.Helpers;
using DocumentManager;
using DocumentManager.ComponentService;
using MSZ;
using Newtonsoft.Json.Linq;
using OPCUAViewModel;
using ReportManager;
using ScreenManager.ComponentService;
using ScreenSettings;
using StringManager;
using SysVariables;
using UFProjectManager;
using UFRecipeSettings;
using LanroTix.ComponentService;
using UFUserEditor.ComponentService;
using Utilities;
using WebNExTHMI.Properties;
using WebSessions;
using WPFPenHelpers;
using WPFUtilities;
using Mail = System.Net.Mail;
using ScreenManagerComponent = ScreenManager.ComponentService.ScreenManagerComponent;

namespace WebNExTHMI.PlatformComponents
{
  public abstract partial class PlatformComponents
  {
    /// <summary>
    /// Casting both sides to Uri makes == call Uri's overloaded operator, which compares the URI
    /// values rather than references, so two separately parsed equal URIs give true; two nulls also
    /// give true and one null gives false.
    /// </summary>
    internal static bool UriEquals(object c, object e)
    {
      return (Uri)c == (Uri)e;
    }

    /// <summary>
    /// The project document resolves the top screen through the document manager passed as e; the
    /// bottom, left, right and app-bar variants below follow the same cast-and-forward pattern with
    /// the same argument order.
    /// </summary>
    internal static object GetTopScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetTopScreen((IDocumentManager)e);
    }

    /// <summary>
    /// The path string and the owning document are passed straight to the static
    /// ScreenDocument.FromFile factory, which decides how a missing or unreadable file is reported.
    /// </summary>
    internal static object ScreenDocumentFromFile(object c, object e)
    {
      return ScreenDocument.FromFile((string)c, (IDocument)e);
    }

    /// <summary>
    /// The object must implement IDisposable or the cast throws; after this call the object should
    /// not be used again.
    /// </summary>
    internal static void DisposeObject(object c)
    {
      ((IDisposable)c).Dispose();
    }

    internal static object GetBottomScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetBottomScreen((IDocumentManager)e);
    }

    /// <summary>
    /// Returns the screen's height as a double; GetScreenWidth reads Width the same way.
    /// </summary>
    internal static double GetScreenHeight(object c)
    {
      return ((ScreenDocument)c).Height;
    }

    internal static object GetLeftScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetLeftScreen((IDocumentManager)e);
    }

    internal static double GetScreenWidth(object c)
    {
      return ((ScreenDocument)c).Width;
    }

    internal static object GetRightScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetRightScreen((IDocumentManager)e);
    }

    internal static object GetAppBarTopScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetAppBarTopScreen((IDocumentManager)e);
    }

    internal static object GetAppBarBottomScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetAppBarBottomScreen((IDocumentManager)e);
    }

    internal static object GetAppBarRightScreen(object c, object e)
    {
      return ((UFProjectDocument)c).GetAppBarRightScreen((IDocumentManager)e);
    }

    /// <summary>
    /// The document and both strings go to the component in the order received; swapping g and m
    /// changes which value lands in each parameter.
    /// </summary>
    internal static object GetNodeIdEntityReference(object c, object e, object g, object m)
    {
      return ((LanroTixManagerComponent)c).GetNodeIdEntityReference((IDocument)e, (string)g, (string)m);
    }

    internal static object GetDefApplicationName(object c, object e)
    {
      return ((LanroTixManagerComponent)c).GetDefApplicationName((IDocument)e);
    }

    /// <summary>
    /// The user-editor component answers per document, and for the calls taking g, per the string
    /// passed as g.
    /// </summary>
    internal static int GetAutoLogoutSeconds(object c, object e, object g)
    {
      return ((UFUserEditorManagerComponent)c).GetAutoLogoutSeconds((IDocument)e, (string)g);
    }

    internal static bool GetEnableUserManager(object c, object e)
    {
      return ((UFUserEditorManagerComponent)c).GetEnableUserManager((IDocument)e);
    }

    internal static int GetMinRequiredPasswordLength(object c, object e)
    {
      return ((UFUserEditorManagerComponent)c).GetMinRequiredPasswordLength((IDocument)e);
    }

    internal static object GetUserRole(object c, object e, object g)
    {
      return ((UFUserEditorManagerComponent)c).GetUserRole((IDocument)e, (string)g);
    }

    internal static int GetUserAccessLevel(object c, object e, object g)
    {
      return ((UFUserEditorManagerComponent)c).GetUserAccessLevel((IDocument)e, (string)g);
    }

    internal static int GetUserAccessMask(object c, object e, object g)
    {
      return ((UFUserEditorManagerComponent)c).GetUserAccessMask((IDocument)e, (string)g);
    }

    internal static object GetUserElectronicSignature(object c, object e, object g)
    {
      return ((UFUserEditorManagerComponent)c).GetUserElectronicSignature((IDocument)e, (string)g);
    }

    /// <summary>
    /// Path.ChangeExtension replaces everything after the last dot, adding the dot if missing:
    /// ("report.repx", "pdf") gives "report.pdf", and a null extension removes it, giving "report".
    /// </summary>
    internal static object ChangeExtension(object c, object e)
    {
      return Path.ChangeExtension((string)c, (string)e);
    }

    internal static object GetTileName(object c)
    {
      return ((TileInfo)c).Name;
    }

    internal static object GetTypeLabel(object c)
    {
      return ((ScreenManagerComponent)c).TypeLabel;
    }

    /// <summary>
    /// Because e is typed object, this binds to the single-argument Format overload, so an array
    /// passed as e fills only {0} with the array itself and is not spread across {0}, {1}, and so
    /// on.
    /// </summary>
    internal static object FormatString(object c, object e)
    {
      return string.Format((string)c, e);
    }

    /// <summary>
    /// string.Replace replaces every occurrence; a null or empty search string makes it throw,
    /// while a null replacement removes the matches.
    /// </summary>
    internal static object ReplaceString(object c, object e, object g)
    {
      return ((string)c).Replace((string)e, (string)g);
    }

    internal static void SetTileName(object c, object e)
    {
      ((TileInfo)c).Name = (string)e;
    }

    /// <summary>
    /// Every occurrence of e is replaced, for example ReplaceChar("a\\b\\c", '\\', '/') gives
    /// "a/b/c".
    /// </summary>
    internal static object ReplaceChar(object c, char e, char g)
    {
      return ((string)c).Replace(e, g);
    }

    /// <summary>
    /// The color is the WPF System.Windows.Media.Color struct returned by the screen controller for
    /// the screen URI.
    /// </summary>
    internal static System.Windows.Media.Color GetIdentityColor(object c, object e)
    {
      return ((IScreenController)c).GetIdentityColor((Uri)e);
    }

    /// <summary>
    /// The three size flags have separate setters; nothing here keeps them mutually exclusive, so
    /// that must be ensured by whoever sets them.
    /// </summary>
    internal static void SetTileIsExtraSmall(object c, bool value)
    {
      ((TileInfo)c).IsExtraSmall = value;
    }

    internal static void SetTileIsLarge(object c, bool value)
    {
      ((TileInfo)c).IsLarge = value;
    }

    internal static void SetTileIsExtraLarge(object c, bool value)
    {
      ((TileInfo)c).IsExtraLarge = value;
    }

    /// <summary>
    /// The target member is spelled MakeAbosoluteUri; the argument order (URI, then document
    /// manager) is kept as received.
    /// </summary>
    internal static object MakeAbsoluteUri(object c, object e, object g)
    {
      return ((UFProjectDocument)c).MakeAbosoluteUri((Uri)e, (IDocumentManager)g);
    }

    internal static bool UriNotEquals(object c, object e)
    {
      return (Uri)c != (Uri)e;
    }

    /// <summary>
    /// Returns the running AppDomain; GetBaseDirectory then reads its BaseDirectory, the
    /// application folder used for assembly probing.
    /// </summary>
    internal static object GetCurrentDomain()
    {
      return AppDomain.CurrentDomain;
    }

    internal static object GetBaseDirectory(object c)
    {
      return ((AppDomain)c).BaseDirectory;
    }

    /// <summary>
    /// Unlike MakeAbsoluteUri, the second argument here is a string, not a document manager.
    /// </summary>
    internal static object MakeRelativeUri(object c, object e, object g)
    {
      return ((UFProjectDocument)c).MakeRelativeUri((Uri)e, (string)g);
    }

    internal static void SetTileImageUrl(object c, object e)
    {
      ((TileInfo)c).ImageUrl = (string)e;
    }

    internal static void SetTileSection(object c, object e)
    {
      ((TileInfo)c).Section = (string)e;
    }

    internal static object GetTileSection(object c)
    {
      return ((TileInfo)c).Section;
    }

    /// <summary>
    /// The geo-related adapters below read values from the screen controller per URI and copy them
    /// into TileInfo through separate setters, one property per call.
    /// </summary>
    internal static bool GetHasGeoCoordinates(object c, object e)
    {
      return ((IScreenController)c).GetHasGeoCoordinates((Uri)e);
    }

    internal static void SetTileHasGeoCoordinates(object c, bool value)
    {
      ((TileInfo)c).HasGeoCoordinates = value;
    }

    internal static void SetTileLatitude(object c, double value)
    {
      ((TileInfo)c).Latitude = value;
    }

    internal static void SetTileLongitude(object c, double value)
    {
      ((TileInfo)c).Longitude = value;
    }

    internal static object GetUsersVisibility(object c, object e)
    {
      return ((IScreenController)c).GetUsersVisibility((Uri)e);
    }

    internal static void SetTileUsersVisibility(object c, object e)
    {
      ((TileInfo)c).UsersVisibility = (string)e;
    }

    internal static object GetRolesVisibility(object c, object e)
    {
      return ((IScreenController)c).GetRolesVisibility((Uri)e);
    }

    internal static void SetTileRolesVisibility(object c, object e)
    {
      ((TileInfo)c).RolesVisibility = (string)e;
    }

    /// <summary>
    /// The value is returned as a double exactly as the controller gives it; nothing here links it
    /// to SetTileMaxZoomLevel.
    /// </summary>
    internal static double GetMapMinZoomLevelVisibility(object c, object e)
    {
      return ((IScreenController)c).GetMapMinZoomLevelVisibility((Uri)e);
    }

    internal static void SetTileMaxZoomLevel(object c, double value)
    {
      ((TileInfo)c).MaxZoomLevel = value;
    }

    internal static object GetLatitudeTag(object c, object e)
    {
      return ((IScreenController)c).GetLatitudeTag((Uri)e);
    }

    internal static void SetTileLatTag(object c, object e)
    {
      ((TileInfo)c).LatTag = (string)e;
    }

    internal static void SetTileLonTag(object c, object e)
    {
      ((TileInfo)c).LonTag = (string)e;
    }

    /// <summary>
    /// Delegates to GetDataLayerAuditLogItem with the object and an int index; the result is passed through
    /// unchanged.
    /// </summary>
    internal static object InvokeIndexed(object c, int e)
    {
      // GetDataLayerAuditLogItem is declared elsewhere in this partial class.
      return GetDataLayerAuditLogItem(c, e);
    }

    internal static void MonitorExit(object c)
    {
      // Monitor.Exit throws SynchronizationLockException unless the calling thread currently holds
      // the lock on c, so it must follow a matching Monitor.Enter on the same object and thread.
      Monitor.Exit(c);
    }

    internal static object GetHistorianConnection(object c, object e, object g)
    {
      return ((LanroTixManagerComponent)c).GetHistorianConnection((IDocument)e, (string)g);
    }

    internal static object ReplaceServerRenamedOnDataSource(object c, object e)
    {
      // Both strings go to the static view-model method in the order received, and its returned
      // string is passed back unchanged.
      return RealTimeConnectionManagerViewModel.ReplaceServerRenamedOnDataSource((string)c, (string)e);
    }

    internal static DateTime SqlDateTimeToDateTime(System.Data.SqlTypes.SqlDateTime c)
    {
      // The explicit SqlDateTime conversion throws SqlNullValueException when the value is
      // SqlDateTime.Null, so null database values must be checked before this call.
      return (DateTime)c;
    }

    /// <summary>
    /// Start and end are set independently; nothing here enforces DateTimeStart &lt;= DateTimeEnd.
    /// </summary>
    internal static void SetDateTimeStart(object c, DateTime value)
    {
      ((SettingsStorage)c).DateTimeStart = value;
    }

    internal static void SetDateTimeEnd(object c, DateTime value)
    {
      ((SettingsStorage)c).DateTimeEnd = value;
    }

    internal static void SetMinAggregation(object c, bool value)
    {
      ((SerieSettings)c).MinAggregation = value;
    }

    internal static void SetMaxAggregation(object c, bool value)
    {
      ((SerieSettings)c).MaxAggregation = value;
    }

    internal static object ReadProjectTitle()
    {
      // GetProjectTitle is another member of this partial class; its result is returned unchanged.
      return GetProjectTitle();
    }

    internal static bool StartsWith(object c, object e)
    {
      // string.StartsWith(string) uses a culture-sensitive comparison under the current culture,
      // not an ordinal one, and a null prefix throws ArgumentNullException.
      return ((string)c).StartsWith((string)e);
    }

    internal static object SubstringFrom(object c, int e)
    {
      // Substring(e) returns the tail from index e; e equal to the length gives an empty string,
      // and a larger or negative e throws ArgumentOutOfRangeException.
      return ((string)c).Substring(e);
    }

    internal static object ConcatTwo(object c, object e)
    {
      // string.Concat treats null arguments as empty strings, so ConcatTwo(null, "x") gives "x".
      return string.Concat((string)c, (string)e);
    }

    internal static object CreateParameterExpression(Type c, object e)
    {
      // Creates the lambda parameter node that property and field accesses below are built on; the
      // name string may be null.
      return Expression.Parameter(c, (string)e);
    }

    internal static object GetMethodFromHandle(RuntimeMethodHandle c)
    {
      // The handle overload without a declaring type throws ArgumentException for methods declared
      // on generic types.
      return MethodBase.GetMethodFromHandle(c);
    }

    internal static object CreatePropertyExpression(object c, object e)
    {
      // This Expression.Property overload takes a property accessor MethodInfo, such as a getter
      // resolved by GetMethodFromHandle, not a PropertyInfo.
      return Expression.Property((Expression)c, (MethodInfo)e);
    }

    internal static Type GetTypeFromHandle(RuntimeTypeHandle c)
    {
      return Type.GetTypeFromHandle(c);
    }

    /// <summary>
    /// The explicit type lets a constant match the other operand's type, for example
    /// Expression.Constant(5, typeof(int?)) for comparison with a nullable member.
    /// </summary>
    internal static object CreateConstantExpression(object c, Type e)
    {
      return Expression.Constant(c, e);
    }

    /// <summary>
    /// Like GetMethodFromHandle, a field declared on a generic type cannot be resolved from its
    /// handle alone.
    /// </summary>
    internal static object GetFieldFromHandle(RuntimeFieldHandle c)
    {
      return FieldInfo.GetFieldFromHandle(c);
    }

    internal static object CreateFieldExpression(object c, object e)
    {
      return Expression.Field((Expression)c, (FieldInfo)e);
    }

    /// <summary>
    /// Expression.Equal throws InvalidOperationException when no equality operator exists for the
    /// two operand types; mismatched operands can be aligned first with CreateConvertExpression.
    /// </summary>
    internal static object CreateEqualExpression(object c, object e)
    {
      return Expression.Equal((Expression)c, (Expression)e);
    }

    /// <summary>
    /// AndAlso short-circuits and needs two boolean operands; CreateOrElseExpression below is its
    /// OR counterpart.
    /// </summary>
    internal static object CreateAndAlsoExpression(object c, object e)
    {
      return Expression.AndAlso((Expression)c, (Expression)e);
    }

    internal static object GetSerieNodeId(object c)
    {
      return ((SerieSettings)c).NodeID;
    }

    /// <summary>
    /// DateTime equality compares ticks only and ignores Kind, so a UTC and a local value with the
    /// same ticks compare equal.
    /// </summary>
    internal static bool DateTimeEquals(DateTime c, DateTime e)
    {
      return c == e;
    }

    internal static DateTime GetDateTimeEnd(object c)
    {
      return ((SettingsStorage)c).DateTimeEnd;
    }

    internal static DateTime GetDateTimeStart(object c)
    {
      return ((SettingsStorage)c).DateTimeStart;
    }

    internal static bool DateTimeNotEquals(DateTime c, DateTime e)
    {
      return c != e;
    }

    /// <summary>
    /// Subtracting a TimeSpan throws ArgumentOutOfRangeException if the result would fall before
    /// DateTime.MinValue.
    /// </summary>
    internal static DateTime SubtractTimeSpan(DateTime c, TimeSpan e)
    {
      return c - e;
    }

    internal static object CreateConvertExpression(object c, Type e)
    {
      return Expression.Convert((Expression)c, e);
    }

    /// <summary>
    /// With a null method the default operator for the operand types is used; liftToNull g set to
    /// true makes a comparison of nullable operands yield bool? instead of bool.
    /// </summary>
    internal static object CreateNotEqualExpression(object c, object e, bool g, object m)
    {
      return Expression.NotEqual((Expression)c, (Expression)e, g, (MethodInfo)m);
    }

    internal static object CreateNotExpression(object c)
    {
      return Expression.Not((Expression)c);
    }

    /// <summary>
    /// Same liftToNull and method rules as CreateNotEqualExpression;
    /// CreateGreaterThanOrEqualExpression and CreateGreaterThanExpression follow them too.
    /// </summary>
    internal static object CreateLessThanOrEqualExpression(object c, object e, bool g, object m)
    {
      return Expression.LessThanOrEqual((Expression)c, (Expression)e, g, (MethodInfo)m);
    }

    internal static object CreateOrElseExpression(object c, object e)
    {
      return Expression.OrElse((Expression)c, (Expression)e);
    }

    internal static object CreateGreaterThanOrEqualExpression(object c, object e, bool g, object m)
    {
      return Expression.GreaterThanOrEqual((Expression)c, (Expression)e, g, (MethodInfo)m);
    }

    /// <summary>
    /// The test must be boolean and both branches must have the same type, otherwise
    /// Expression.Condition throws ArgumentException.
    /// </summary>
    internal static object CreateConditionExpression(object c, object e, object g)
    {
      return Expression.Condition((Expression)c, (Expression)e, (Expression)g);
    }

    internal static int GetDataValueCount(object c)
    {
      // The cast is to the exact List<MyDataValue> type, so another list or collection type throws
      // InvalidCastException.
      return ((List<MyDataValue>)c).Count;
    }

    /// <summary>
    /// numPoints, numCompressRation and numCompressPoint are written directly as fields on the
    /// serie settings, each through its own call.
    /// </summary>
    internal static void SetNumPoints(object c, int value)
    {
      ((SerieSettings)c).numPoints = value;
    }

    internal static void SetNumCompressRation(object c, int value)
    {
      ((SerieSettings)c).numCompressRation = value;
    }

    internal static object CreateGreaterThanExpression(object c, object e, bool g, object m)
    {
      return Expression.GreaterThan((Expression)c, (Expression)e, g, (MethodInfo)m);
    }

    /// <summary>
    /// A null instance expression makes this a static method call; g must be an Expression array
    /// whose count matches the method's parameters.
    /// </summary>
    internal static object CreateCallExpression(object c, object e, object g)
    {
      return Expression.Call((Expression)c, (MethodInfo)e, (Expression[])g);
    }

    internal static void SetNumCompressPoint(object c, int value)
    {
      ((SerieSettings)c).numCompressPoint = value;
    }

    /// <summary>
    /// The ConnectionStringParser adapters work on one parser instance: parts are read or removed
    /// by name, then GetParsedConnectionString returns the rebuilt string.
    /// </summary>
    internal static object GetConnectionStringPart(object c, object e)
    {
      return ((ConnectionStringParser)c).GetPartByName((string)e);
    }

    internal static object GetConnectionStringFromXpoConnection(object c)
    {
      // Extracts a plain connection string from an XPO-format one;
      // GetDataProviderFromXpoConnection reads the provider from the same input.
      return DataReader.Helpers.XpoConversionHelper.GetConnectionStringFromXpoConnection((string)c);
    }

    internal static void RemoveConnectionStringPart(object c, object e)
    {
      ((ConnectionStringParser)c).RemovePartByName((string)e);
    }

    internal static object GetParsedConnectionString(object c)
    {
      return ((ConnectionStringParser)c).GetConnectionString();
    }

    internal static bool GetMinAggregation(object c)
    {
      return ((SerieSettings)c).MinAggregation;
    }

    internal static bool GetMaxAggregation(object c)
    {
      return ((SerieSettings)c).MaxAggregation;
    }

    internal static bool GetAvgAggregation(object c)
    {
      return ((SerieSettings)c).AvgAggregation;
    }

    internal static object GetDataProviderFromXpoConnection(object c)
    {
      return XpoConversionHelper.GetDataProviderFromXpoConnection((string)c);
    }

    /// <summary>
    /// Each DataLoggerSettings property has its own setter; Columns takes a DataLoggerColumns
    /// collection.
    /// </summary>
    internal static void SetLoggerName(object c, object e)
    {
      ((DataLoggerSettings)c).Name = (string)e;
    }

    internal static void SetLoggerTableName(object c, object e)
    {
      ((DataLoggerSettings)c).TableName = (string)e;
    }

    internal static void SetLoggerUtcTimeColumnName(object c, object e)
    {
      ((DataLoggerSettings)c).UtcTimeColumnName = (string)e;
    }

    internal static void SetLoggerColumns(object c, object e)
    {
      ((DataLoggerSettings)c).Columns = (DataLoggerColumns)e;
    }

    internal static object GetLoggerName(object c)
    {
      return ((DataLoggerSettings)c).Name;
    }

    internal static object GetLoggerTableName(object c)
    {
      return ((DataLoggerSettings)c).TableName;
    }

    internal static bool GetUseTableAggregation(object c)
    {
      return ((SerieSettings)c).UseTableAggregation;
    }

    internal static object GetLoggerUtcTimeColumnName(object c)
    {
      return ((DataLoggerSettings)c).UtcTimeColumnName;
    }

    /// <summary>
    /// These two read per-column options from a DataLoggerColumn, not from the logger settings.
    /// </summary>
    internal static bool GetAddSourceTimeStampColumn(object c)
    {
      return ((DataLoggerColumn)c).AddSourceTimeStampColumn;
    }

    internal static object GetSourceTimeStampColumnName(object c)
    {
      return ((DataLoggerColumn)c).SourceTimeStampColumnName;
    }

    internal static object ConcatThree(object c, object e, object g)
    {
      return string.Concat((string)c, (string)e, (string)g);
    }

    /// <summary>
    /// CreateDbConnection, CreateDbDataAdapter, CreateDbCommand and CreateDbParameter return
    /// provider objects that are wired together by SetSelectCommand, SetCommandConnection,
    /// SetCommandText and AddParameter before FillSchema or FillDataSet run.
    /// </summary>
    internal static object CreateDbConnection(object c, object e)
    {
      return DataReader.DataReader.CreateDbConnection((string)c, (string)e);
    }

    internal static object CreateDbDataAdapter(object c)
    {
      return DataReader.DataReader.CreateDbDataAdapter((string)c);
    }

    internal static object CreateSchemaInfo(object c, object e)
    {
      return DbSchemaInfoFactory.CreateSchemaInfo((string)c, (string)e);
    }

    internal static object CreateDbCommand(object c)
    {
      return DataReader.DataReader.CreateDbCommand((string)c);
    }

    internal static void SetSelectCommand(object c, object e)
    {
      ((System.Data.Common.DbDataAdapter)c).SelectCommand = (System.Data.Common.DbCommand)e;
    }

    internal static object GetSelectCommand(object c)
    {
      return ((System.Data.Common.DbDataAdapter)c).SelectCommand;
    }

    internal static void SetCommandConnection(object c, object e)
    {
      ((System.Data.Common.DbCommand)c).Connection = (System.Data.Common.DbConnection)e;
    }

    /// <summary>
    /// CommandTimeout is in seconds; how zero or negative values are handled depends on the ADO.NET
    /// provider.
    /// </summary>
    internal static void SetCommandTimeout(object c, int e)
    {
      ((System.Data.Common.DbCommand)c).CommandTimeout = e;
    }

    internal static bool GetIsSupportedTopKeyword(object c)
    {
      return ((DbSchemaInfo)c).IsSupportedTopKeyword;
    }

    /// <summary>
    /// StringBuilder.AppendFormat returns the same builder, so the result can be chained; the One,
    /// Two and Three variants differ only in how many format arguments they pass.
    /// </summary>
    internal static object AppendFormatOne(object c, object e, object g)
    {
      return ((StringBuilder)c).AppendFormat((string)e, g);
    }

    internal static object WrapObjectName(object c, object e)
    {
      // Quoting is delegated to the schema info, which follows the quoting rules of the database
      // it was created for.
      return ((DbSchemaInfo)c).QuoteIdentifier((string)e);
    }

    internal static object AppendFormatTwo(object c, object e, object g, object m)
    {
      return ((StringBuilder)c).AppendFormat((string)e, g, m);
    }

    internal static object CreateDbParameter(object c)
    {
      return DataReader.DataReader.CreateDbParameter((string)c);
    }

    internal static void SetParameterDbType(object c, System.Data.DbType e)
    {
      ((System.Data.Common.DbParameter)c).DbType = e;
    }

    internal static void SetParameterName(object c, object e)
    {
      ((System.Data.Common.DbParameter)c).ParameterName = (string)e;
    }

    internal static object FormatParameterName(object c, object e)
    {
      return ((DbSchemaInfo)c).FormatParameterName((string)e);
    }

    /// <summary>
    /// DbParameterCollection.Add(object) returns the index of the added parameter; the object must
    /// be the provider's own parameter type.
    /// </summary>
    internal static int AddParameter(object c, object e)
    {
      return ((System.Data.Common.DbParameterCollection)c).Add(e);
    }

    internal static object GetParameterName(object c)
    {
      return ((System.Data.Common.DbParameter)c).ParameterName;
    }

    internal static object AppendFormatThree(object c, object e, object g, object m, object n)
    {
      return ((StringBuilder)c).AppendFormat((string)e, g, m, n);
    }

    internal static void SetCommandText(object c, object e)
    {
      ((System.Data.Common.DbCommand)c).CommandText = (string)e;
    }

    /// <summary>
    /// FillSchema adds the table structure without rows and returns the resulting DataTable array;
    /// the SchemaType chooses between source and mapped column names.
    /// </summary>
    internal static object FillSchema(object c, object e, System.Data.SchemaType g, object m)
    {
      return ((System.Data.Common.DbDataAdapter)c).FillSchema((System.Data.DataSet)e, g, (string)m);
    }

    /// <summary>
    /// Fill returns the number of rows added or refreshed in the named table of the DataSet.
    /// </summary>
    internal static int FillDataSet(object c, object e, object g)
    {
      return ((System.Data.Common.DbDataAdapter)c).Fill((System.Data.DataSet)e, (string)g);
    }

    internal static object GetDataSetTables(object c)
    {
      return ((System.Data.DataSet)c).Tables;
    }

    internal static object GetTableAt(object c, int e)
    {
      return ((System.Data.DataTableCollection)c)[e];
    }

    /// <summary>
    /// The sort string takes column names with optional ASC or DESC, for example "Time ASC".
    /// </summary>
    internal static void SetViewSort(object c, object e)
    {
      ((System.Data.DataView)c).Sort = (string)e;
    }

    /// <summary>
    /// Current is only valid after EnumeratorMoveNext has returned true; reading it earlier or
    /// after the end is invalid.
    /// </summary>
    internal static object GetEnumeratorCurrent(object c)
    {
      return ((IEnumerator)c).Current;
    }

    /// <summary>
    /// Adding a TimeSpan throws ArgumentOutOfRangeException if the result passes DateTime.MaxValue.
    /// </summary>
    internal static DateTime AddTimeSpan(DateTime c, TimeSpan e)
    {
      return c + e;
    }

    internal static object GetTableColumns(object c)
    {
      return ((System.Data.DataTable)c).Columns;
    }

    /// <summary>
    /// The row view is indexed by column name; ColumnsContain lets a caller check the name on the
    /// table's columns first.
    /// </summary>
    internal static object GetRowViewValue(object c, object e)
    {
      return ((System.Data.DataRowView)c)[(string)e];
    }

    internal static bool ColumnsContain(object c, object e)
    {
      return ((System.Data.DataColumnCollection)c).Contains((string)e);
    }

    internal static bool EnumeratorMoveNext(object c)
    {
      return ((IEnumerator)c).MoveNext();
    }

    internal static int GetViewCount(object c)
    {
      return ((System.Data.DataView)c).Count;
    }

    internal static int MaxInt(int c, int e)
    {
      // Returns the larger value, for example MaxInt(3, 7) gives 7.
      return Math.Max(c, e);
    }

    /// <summary>
    /// Delegates to IsHistoricalSourceAvailable and returns its bool result.
    /// </summary>
    internal static bool EvaluateCondition(object c)
    {
      return IsHistoricalSourceAvailable(c);
    }

    internal static TimeSpan SubtractDateTimes(DateTime c, DateTime e)
    {
      // The difference is negative when c is earlier, for example 10:00 minus 12:30 gives -02:30;
      // Kind is ignored.
      return c - e;
    }

    internal static object GetSerieHistoricalName(object c)
    {
      return ((SerieSettings)c).HistoricalName;
    }

    internal static bool UsesAggregatedTables(object c, object e, object g)
    {
      // The target member is spelled UsesAggreagatedTables; document and name are passed in that
      // order.
      return ((LanroTixManagerComponent)c).UsesAggreagatedTables((IDocument)e, (string)g);
    }

    internal static object LoadReportDocument(object c)
    {
      // CreateReportDocument is another member of this partial class that receives the string as
      // given.
      return CreateReportDocument((string)c);
    }

    internal static object ParseJObject(object c)
    {
      // JObject.Parse throws JsonReaderException for text that is not a valid JSON object.
      return JObject.Parse((string)c);
    }

    internal static object GetJObjectToken(object c, object e)
    {
      // The JObject indexer returns null for a missing property, which the conversions below then
      // receive.
      return ((JObject)c)[(string)e];
    }

    internal static int TokenToInt(object c)
    {
      // The explicit int conversion throws when the token is null or cannot be read as a number,
      // whereas TokenToString returns null for a null token.
      return (int)(JToken)c;
    }

    internal static object TokenToString(object c)
    {
      return (string)(JToken)c;
    }

    internal static bool DirectoryExists(object c)
    {
      return Directory.Exists((string)c);
    }

    /// <summary>
    /// CreateDirectory creates every missing parent folder and returns a DirectoryInfo even when
    /// the directory already exists.
    /// </summary>
    internal static object CreateDirectory(object c)
    {
      return Directory.CreateDirectory((string)c);
    }

    internal static object CombinePath(object c, object e)
    {
      // If e is a rooted path, Path.Combine returns e and discards c.
      return Path.Combine((string)c, (string)e);
    }

    /// <summary>
    /// Writes the report to the given file path; ExportReportToPdfFile does the same in PDF format.
    /// </summary>
    internal static void ExportReportToHtmlFile(object c, object e)
    {
      ((XtraReport)c).ExportToHtml((string)e);
    }

    internal static void ExportReportToPdfFile(object c, object e)
    {
      ((XtraReport)c).ExportToPdf((string)e);
    }

    internal static object GetNoReportFileTypeText()
    {
      return Resources.NoReportFileType;
    }

    /// <summary>
    /// With RemoveEmptyEntries, "a,,b" split on ',' gives two items, "a" and "b"; with None it
    /// gives three, including an empty string.
    /// </summary>
    internal static object SplitString(object c, char e, StringSplitOptions g)
    {
      return ((string)c).Split(e, g);
    }

    /// <summary>
    /// The cast is to ICollection&lt;string&gt;, which a string array from SplitString satisfies.
    /// </summary>
    internal static int GetStringCollectionCount(object c)
    {
      return ((ICollection<string>)c).Count;
    }

    internal static object GetMissingParameterText()
    {
      return Resources.MissingParameterExecutingReportCommand;
    }

    /// <summary>
    /// The stream variants write into a caller-owned stream; its position afterwards depends on the
    /// export, and SeekStream can reposition it.
    /// </summary>
    internal static void ExportReportToCsvStream(object c, object e)
    {
      ((XtraReport)c).ExportToCsv((Stream)e);
    }

    internal static object GetMailAttachments(object c)
    {
      return ((Mail.MailMessage)c).Attachments;
    }

    internal static void ExportReportToHtmlStream(object c, object e)
    {
      ((XtraReport)c).ExportToHtml((Stream)e);
    }

    /// <summary>
    /// Seek returns the new position, so SeekStream(s, 0, SeekOrigin.Begin) returns 0 and the
    /// stream can be read from the start.
    /// </summary>
    internal static long SeekStream(object c, long e, SeekOrigin g)
    {
      return ((Stream)c).Seek(e, g);
    }

    internal static void SetMailFrom(object c, object e)
    {
      ((Mail.MailMessage)c).From = (Mail.MailAddress)e;
    }

    /// <summary>
    /// Delegates to IsValidEmailAddress and returns its bool result.
    /// </summary>
    internal static bool InvokeObjectCheck(object c)
    {
      // The argument must be a string or the cast throws before the check runs.
      return IsValidEmailAddress((string)c);
    }

    /// <summary>
    /// Returns the message's recipient collection, which is filled by adding addresses to it.
    /// </summary>
    internal static object GetMailTo(object c)
    {
      return ((Mail.MailMessage)c).To;
    }

    internal static void SetMailSubject(object c, object e)
    {
      ((Mail.MailMessage)c).Subject = (string)e;
    }

    internal static void SetMailBody(object c, object e)
    {
      ((Mail.MailMessage)c).Body = (string)e;
    }

    /// <summary>
    /// bool.Parse accepts "true" or "false" in any letter case with surrounding whitespace, and
    /// throws FormatException for anything else, including "1".
    /// </summary>
    internal static bool ParseBool(object c)
    {
      return bool.Parse((string)c);
    }

    internal static int ParseInt(object c)
    {
      // int.Parse uses the current culture and throws FormatException for non-numeric text and
      // OverflowException beyond Int32, for example "2147483648".
      return int.Parse((string)c);
    }

    /// <summary>
    /// SmtpClient.Port throws ArgumentOutOfRangeException for values not greater than zero.
    /// </summary>
    internal static void SetSmtpPort(object c, int e)
    {
      ((Mail.SmtpClient)c).Port = e;
    }

    internal static int GetStringLength(object c)
    {
      return ((string)c).Length;
    }

    /// <summary>
    /// Setting UseDefaultCredentials replaces the Credentials property, so it must be set before
    /// SetSmtpCredentials or it overwrites the explicit credentials.
    /// </summary>
    internal static void SetSmtpUseDefaultCredentials(object c, bool e)
    {
      ((Mail.SmtpClient)c).UseDefaultCredentials = e;
    }

    internal static void SetSmtpCredentials(object c, object e)
    {
      ((Mail.SmtpClient)c).Credentials = (ICredentialsByHost)e;
    }

    /// <summary>
    /// Send blocks until the server replies, throws InvalidOperationException when no host or
    /// sender is set, and throws SmtpException on delivery failure.
    /// </summary>
    internal static void SendMail(object c, object e)
    {
      ((Mail.SmtpClient)c).Send((Mail.MailMessage)e);
    }

    internal static object GetPrintingSystem(object c)
    {
      // Exposes the report's printing system; PrintTool then prints through a print tool built
      // around a report.
      return ((XtraReport)c).PrintingSystem;
    }

    internal static void PrintTool(object c)
    {
      ((PrintToolBase)c).Print();
    }

    internal static bool RegexIsMatch(object c, object e)
    {
      // IsMatch searches anywhere in the input unless the pattern is anchored, so the pattern \d+
      // matches "ab12".
      return ((Regex)c).IsMatch((string)e);
    }

    internal static object GetNoStatisticsLicenseText()
    {
      return Resources.NoStatisticsLicense;
    }

    internal static bool GetModules(object c, object e)
    {
      // Both strings go to the static MSZView.GetModules in the order received, and its bool
      // result is returned unchanged.
      return MSZView.GetModules((string)c, (string)e);
    }
  }
}
