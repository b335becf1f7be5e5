namespace VSA
{
    /// <summary>
    /// One scratch's result: its name, how far it stays visible (mm) and the normal load where
    /// it becomes visible.
    /// </summary>
    public class DataSetItem
    {
        public string Name;
        public double Distance;
        public double Load;

        /// <summary>
        /// The cells of a DataViewForm row: Scratch Name, Length, Load.
        /// </summary>
        public object[] MakeRow()
        {
            return new object[] { Name, Distance, Load };
        }
    }
}
