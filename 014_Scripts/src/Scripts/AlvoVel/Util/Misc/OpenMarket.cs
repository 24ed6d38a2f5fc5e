/*
 * Open shows this app's Google Play store page, with the URL built from the application
 * identifier.
 */
using UnityEngine;

namespace AlvoVel {
	[Description("Open()메서드를 사용하여, 이 앱을 다운받을 수 있는 마켓을 열어줍니다.")]
	public class OpenMarket : SMonoBehaviour {

		public string defaultURL = "https://www.sample-studio.example/product-1";

		[Button]
		public void Open()
		{
			Application.OpenURL("https://play.google.com/store/apps/details?id=" + Application.identifier);
		}
	}
}
