#region USERCODE IMPORTS
// begin:reserved_for_user_code
using UnityEngine;
// end:reserved_for_user_code
#endregion

namespace Bradaza.Asset
{
	/** @ingroup AssetTextureManager
		 *  @brief A job subclass for @ref TextureManager.
		 *
		 *  This tells you the status of a texture load, and a result containing a texture object.
		 *
		 *  @include sampleTextureManager.cs
		 */
	public class TextureJob : ApiJobWithResult<TextureJobResult, TextureJobStatus>
	{
		/*! \brief Associated variable with parent class enum TextureJobStatus	*/
		public TextureJobStatus status = TextureJobStatus.Failed;
		/*! \brief Holds the result of this texture load	*/
		public TextureJobResult result = new TextureJobResult();

		#region USERCODE CLASS_START
		// begin:reserved_for_user_code
		public override TextureJobStatus GetError()
		{
			// Returns the status field, which starts as Failed.
			return status;
		}
		
		public override TextureJobResult GetResult()
		{
			return result;
		}
		// end:reserved_for_user_code
		#endregion
	}
}
