namespace Data
{
    /// <summary>
    /// Anchors the embedded SQL scripts: resources are looked up in this class's assembly, under
    /// its namespace ("Data.SQL.licensing-0001.sql").
    /// </summary>
    public class LoaderClass
    {
    }
}
