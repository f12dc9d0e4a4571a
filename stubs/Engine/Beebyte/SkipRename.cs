// Stand-in for Beebyte Obfuscator: the [SkipRename] marker (tells the obfuscator to keep a name; nothing to do here).
using System;

namespace Beebyte.Obfuscator
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
	public class SkipRenameAttribute : Attribute { }
}
