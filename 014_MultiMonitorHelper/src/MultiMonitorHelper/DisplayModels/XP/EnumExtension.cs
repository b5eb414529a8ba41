/*
 * Converts the XP-path Rotation flags into DisplayRotation by testing each flag bit separately and
 * OR-ing in its counterpart.
 */
using MultiMonitorHelper.DisplayModels.XP.Enum;

namespace MultiMonitorHelper.DisplayModels.XP
{
	/// <summary>
	/// enum extension
	/// </summary>
	static class EnumExtension
	{
		public static DisplayRotation ToScreenRotation(this Rotation destEnum)
		{
			var result = DisplayRotation.Default;
			
			if((destEnum & Rotation.Default) == 0)
			{
				result |= DisplayRotation.Default;
			}

			// The tests are independent, so several matching bits combine; Rotated90 | Rotated180
			// gives 3, the same value as Rotated270.
			if ((destEnum & Rotation.Rotate180) == Rotation.Rotate180)
			{
				result |= DisplayRotation.Rotated180;
			}

			if ((destEnum & Rotation.Rotate270) == Rotation.Rotate270)
			{
				result |= DisplayRotation.Rotated270;
			}

			if ((destEnum & Rotation.Rotate90) == Rotation.Rotate90)
			{
				result |= DisplayRotation.Rotated90;
			}
			return result;
		}
	}
}
