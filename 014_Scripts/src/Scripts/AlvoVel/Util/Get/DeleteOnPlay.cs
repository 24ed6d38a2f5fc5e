/*
 * Marker component with only a buildOnly flag and no behavior.
 */
using UnityEngine;

namespace AlvoVel
{
	[Description("Build되거나, PlayMode에서 씬이 로드될 때, 컴포넌트를 포함하고 있는 객체를 제거 합니다.")]
	public class DeleteOnPlay : SMonoBehaviour {
	
		public bool buildOnly;
	}
}
