/*
 * Build configuration name that VersionInfo.getGPU_FW_Ver_AsString switches on to choose the tag
 * in its version string.
 */
#region USING directives

using System.Xml.Serialization;
using System.Windows.Forms;

#endregion

namespace galneTra
{
    public static class CompilerAutoGenerateSolutionInfo
    {
        public const string SolutionConfigutationName = "Luce_16_24_AllVersion";
    }
}
