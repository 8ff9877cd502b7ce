#region USERCODE IMPORTS
// begin:reserved_for_user_code
// end:reserved_for_user_code
#endregion

namespace Bradaza.Asset
{
	/** @brief Holds results of a texture load job from @ref TextureManager.
		 *
		 *  @include sampleTextureManager.cs
		 *
		 */
	public class TextureJobResult
	{
		/*! \brief Your loaded Texture2D. 	*/
		public UnityEngine.Texture2D texture2D = null;
		/*! \brief Your loaded RenderTexture. 	*/
		public UnityEngine.RenderTexture renderTexture = null;
		
		#region USERCODE CLASS_START
		// begin:reserved_for_user_code
		
		// end:reserved_for_user_code
		#endregion
	}
}
