#region USERCODE IMPORTS
// begin:reserved_for_user_code
using UnityEngine;
using Bradaza.Utils;
// end:reserved_for_user_code
#endregion

namespace Bradaza.Asset
{


	/// <summary>
	/// Pairs a Texture2D with a RenderTexture. Both fields start null, and nothing in this class
	/// fills or releases them.
	/// </summary>
	public class BradazaTexture
	{
		#region USERCODE CLASS_START
		// begin:reserved_for_user_code		
		public Texture2D texture = null;
		public RenderTexture renderTexture = null;
		// end:reserved_for_user_code
		#endregion
	}
}
