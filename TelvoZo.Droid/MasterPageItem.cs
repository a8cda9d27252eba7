/*
 * Plain data holder pairing an Index, Title and Icon text with a TargetType.
 */
using System;

namespace TelvoZo.Droid
{
	public class MasterPageItem
	{
		public int Index { get; set; }
		public string Title { get; set; }
		public string Icon { get; set; }
		public Type TargetType { get; set; }
	}
}
