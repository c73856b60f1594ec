/*
 * The kinds of stroke the meeting surface draws. The value travels to the peers as a number in
 * the DRAW_PEN packet, so it must be the same on both sides: 0-9 follow the pen picker's Tags
 * (4 is the text stamp, which has no stroke kind), the previews and their wipes come after.
 */
namespace FenvoBex.FormControl
{
	public enum EnumPenType
	{
		PEN = 0,
		MARKER = 1,
		ERASER = 2,
		AREA_ERASE = 3,
		LINE = 5,
		BOX = 6,
		FILL_BOX = 7,
		ARC = 8,
		FILL_ARC = 9,
		// Previews, drawn over the page and memo without touching the memo.
		TEMP_MARKER = 11,
		TEMP_AREA_ERASE = 13,
		TEMP_LINE = 15,
		TEMP_BOX = 16,
		TEMP_FILL_BOX = 17,
		TEMP_ARC = 18,
		TEMP_FILL_ARC = 19,
		// Wipes of the preview drawn between the same two points.
		CLEAR_AREA_ERASE = 23,
		CLEAR_LINE = 25,
		CLEAR_BOX = 26,
		CLEAR_FILL_BOX = 27,
		CLEAR_ARC = 28,
		CLEAR_FILL_ARC = 29
	}
}
