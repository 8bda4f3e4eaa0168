namespace Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("VirtualPhotoOrganizer.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static System.Drawing.Bitmap _1275240955_control_pause
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("1275240955_control_pause"))); }
        }

        internal static System.Drawing.Bitmap _1275240965_control_play
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("1275240965_control_play"))); }
        }

        internal static System.Drawing.Bitmap _1275241060_resultset_previous
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("1275241060_resultset_previous"))); }
        }

        internal static System.Drawing.Bitmap _1275241076_resultset_next
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("1275241076_resultset_next"))); }
        }

        internal static System.Drawing.Bitmap _1275241127_control_stop
        {
            get { return ((System.Drawing.Bitmap)(ResourceManager.GetObject("1275241127_control_stop"))); }
        }
    }
}
