/// <summary>
/// The desktop's texts read as MorphResources.&lt;name&gt; (the chart tool bar's and series list's tool tips, the chart
/// settings page's title and labels, the database time-out settings' field names, the file action helper's error
/// title): each is the language text of its name, read through the desktop's language resources (Res), where an
/// unknown name gives the name.
/// </summary>
internal static class MorphResources
{
    public static string AddFieldTT => Res.Get(nameof(AddFieldTT));

    public static string DeleteFieldsTT => Res.Get(nameof(DeleteFieldsTT));

    public static string RemoveSeriesTT => Res.Get(nameof(RemoveSeriesTT));

    public static string ChartOptionsNoSeries => Res.Get(nameof(ChartOptionsNoSeries));

    public static string ViewReportDesign => Res.Get(nameof(ViewReportDesign));

    public static string ReportCharPhotoTT => Res.Get(nameof(ReportCharPhotoTT));

    public static string ViewReportDesignShowTitle => Res.Get(nameof(ViewReportDesignShowTitle));

    public static string ViewReportDesignShowAnnotation => Res.Get(nameof(ViewReportDesignShowAnnotation));

    public static string ViewReportDesignLegendLocation => Res.Get(nameof(ViewReportDesignLegendLocation));

    public static string SQL_Info_Group_1_TITLE => Res.Get(nameof(SQL_Info_Group_1_TITLE));

    public static string SQL_Info_Group_2_TITLE => Res.Get(nameof(SQL_Info_Group_2_TITLE));

    public static string SQL_Info_Group_3_TITLE => Res.Get(nameof(SQL_Info_Group_3_TITLE));

    public static string HIBC_ERROR_LOADING_ANALYSIS_WINDOW => Res.Get(nameof(HIBC_ERROR_LOADING_ANALYSIS_WINDOW));
}
