/*
 * Small internal enums and a name/value pair with a raw byte Kind.
 */
namespace GalroRia.GalvatraVm.Internal
{
	internal enum ValueFlags
	{
		None,
		First,
		Second,
		/// <summary>
		/// Set to 4, so First, Second and Third can combine as bits.
		/// </summary>
		Third = 4
	}

	internal enum EntryKind
	{
		None,
		First,
		Second,
		Third
	}

	internal struct NamedEntry
	{
		public string Name;
		public string Value;
		public byte Kind;
	}
}
