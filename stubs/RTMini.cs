// Stand-in for the RTMini library: only its namespace is imported (IWSubLevel.cs), nothing from it is used.
namespace RTMini {
	// a namespace exists only with a type in it
	internal static class Placeholder { }
}
