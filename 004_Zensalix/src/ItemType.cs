/*
 * Lists item kinds as an enum with a single member.
 */
using System.Drawing.Drawing2D;

namespace Zensalix {
	public enum ItemType {
		/// <summary>
		/// Being first, this has value zero and is the enum's default.
		/// </summary>
		weapon,
	}
}
