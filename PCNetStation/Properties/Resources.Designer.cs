namespace PCNetStation.Properties
{
    /// <summary>
    /// 托盘图标资源
    /// </summary>
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                    resourceMan = new System.Resources.ResourceManager("PCNetStation.Properties.Resources", typeof(Resources).Assembly);
                return resourceMan;
            }
        }

        internal static System.Drawing.Icon ico1 => (System.Drawing.Icon)ResourceManager.GetObject("ico1");

        internal static System.Drawing.Icon ico2 => (System.Drawing.Icon)ResourceManager.GetObject("ico2");

        internal static System.Drawing.Icon ico3 => (System.Drawing.Icon)ResourceManager.GetObject("ico3");
    }
}
