namespace Updater.Properties
{
    /// <summary>
    /// Класс ресурсов со строгой типизацией (Properties\Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Экземпляр ResourceManager, используемый этим классом
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Updater.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Значок предупреждения (System.Drawing.Bitmap)
        /// </summary>
        internal static global::System.Drawing.Bitmap IconWarning
        {
            get
            {
                return ((global::System.Drawing.Bitmap)(ResourceManager.GetObject("IconWarning")));
            }
        }
    }
}
