namespace ixdeVex.Properties
{
    /// <summary>
    /// The program's pictures, from Resources.resx.
    /// </summary>
    internal static class Resources
    {
        static readonly System.Resources.ResourceManager _resourceManager =
            new System.Resources.ResourceManager("ixdeVex.Properties.Resources", typeof(Resources).Assembly);

        internal static System.Drawing.Bitmap logo
        {
            get { return (System.Drawing.Bitmap)_resourceManager.GetObject("logo"); }
        }
    }
}
