using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using Microsoft.VisualBasic.CompilerServices;

namespace DALTEREL
{
    namespace My
    {
        namespace Resources
        {
            [global::Microsoft.VisualBasic.HideModuleName]
            [global::System.Diagnostics.DebuggerNonUserCode]
            [global::System.Runtime.CompilerServices.CompilerGenerated]
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
            internal static partial class Resources
            {
                private static global::System.Resources.ResourceManager resourceMan;

                private static global::System.Globalization.CultureInfo resourceCulture;

                [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
                internal static global::System.Resources.ResourceManager ResourceManager
                {
                    get
                    {
                        if (object.ReferenceEquals(resourceMan, null))
                        {
                            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DALTEREL.Resources", typeof(global::DALTEREL.My.Resources.Resources).Assembly);
                            resourceMan = temp;
                        }
                        return resourceMan;
                    }
                }

                [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
                internal static global::System.Globalization.CultureInfo Culture
                {
                    get
                    {
                        return resourceCulture;
                    }
                    set
                    {
                        resourceCulture = value;
                    }
                }
            }
        }
    }
}
