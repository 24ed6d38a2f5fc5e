/*
 * Runs a timed round where the player taps pictures on a layout to find five target items shown in
 * an answer strip. Initialize picks the layout and, when a board or game id is given, loads the
 * item and answer lists from a stored document; otherwise OnReady draws them at random. OnReady
 * then binds sprites and click handlers and starts SetTime, which counts down only while no popup
 * is open and fades the clock from green through yellow to red. The result popup appears when time
 * runs out or once CheckClear sees all five found, and it shows one of three grades based on
 * count.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ElementManagement;
using LitJson;
using MINEZA;
using AlvoVel;
using UnityEngine;
using UnityEngine.UI;

namespace Seltevel
{
	public class Pages_Contents_MiniGame_Play : BasePage
	{
		private const string TAG = nameof(Pages_Contents_MiniGame_Play);
		/// <summary>
		/// Seconds left in the round; SetTime counts it down, and OnReady copies its starting value
		/// into defaultTime.
		/// </summary>
		public float limitTime = 60f;
		[SerializeField] private GameObject[] typeObjects;
		[SerializeField] private GameObject defaultBackBehaviour;

		[SerializeField] private Transform characterModel;
		[SerializeField] private Image[] clockImages;
		[SerializeField] private Color[] greenColors;
		[SerializeField] private Color[] yellowColors;
		[SerializeField] private Color[] redColors;
		private const int ANSWER_LENGTH = 5;
		/// <summary>
		/// Colour change per second for each of the three clock images, so the green-to-yellow fade
		/// finishes at half of defaultTime and the yellow-to-red fade at zero.
		/// </summary>
		private Color[] deltaToYellowColors = new Color[3];
		private Color[] deltaToRedColors = new Color[3];
		private float defaultTime;
		private int layoutType;
		/// <summary>
		/// Item ids placed on the layout, one per child of the active layout object, in child
		/// order.
		/// </summary>
		private List<int> itemList = new List<int>();
		private CloudGameInfo info;
		private Text timeText;
		private bool isInitialized;
		private bool isActivePopup;
		/// <summary>
		/// Targets still to find; OnClickItem removes each one when it is found, so the list
		/// shrinks during play.
		/// </summary>
		private List<int> answerList = new List<int>();
		private AvatarBehaviour avatar;
		/// <summary>
		/// Number of targets found, used for clear detection, the progress fill and the grade.
		/// </summary>
		private int count = 0;
		/// <summary>
		/// Set by OnClickClear so that the delayed call in SetClickOff does not show the result a
		/// second time.
		/// </summary>
		private bool isClear;

		protected override async Task OnReady()
		{
			if (!isInitialized)
			{
				await Initialize();
			}

			// With no stored game info, draw distinct ids until there is one per layout child,
			// then pick ANSWER_LENGTH distinct ids from them; the second loop ends only if the
			// layout has at least ANSWER_LENGTH children.
			if (info == null)
			{
				var maxTry = false;
				while (!maxTry)
				{
					var question = RandomExtension.RandomFromZero(190);
					if (!itemList.Contains(question))
					{
						itemList.Add(question);
					}

					if (itemList.Count >= typeObjects[layoutType].transform.childCount)
					{
						maxTry = true;
						break;
					}
				}

				maxTry = false;
				while (!maxTry)
				{
					var id = itemList[RandomExtension.RandomFromZero(itemList.Count)];
					if (!answerList.Contains(id))
					{
						answerList.Add(id);
					}

					if (answerList.Count >= ANSWER_LENGTH)
					{
						maxTry = true;
						break;
					}
				}
			}

			// Each child's first class name holds its item id, which OnClickItem parses back when
			// the child is tapped.
			for (var i = 0; i < typeObjects[layoutType].transform.childCount; i++)
			{
				var element = typeObjects[layoutType].transform.GetChild(i).GetComponentInChildren<Element>();
				element.GetChild(0).AddClassName(itemList[i].ToString());
				element.GetChild(0)
					.SetAttribute("href", "OnClickItem(this)");
				element.GetChild(0)
					.SetAttribute("sprite", MiniGameImageCache.main.cachedSpritePaths[itemList[i]]);
			}

			// Slots #answer0 to #answer4 get the target id as a class, so OnClickItem can find the
			// slot with the ".AnswerList .{id}" selector.
			for (var i = 0; i < ANSWER_LENGTH; i++)
			{
				var answerElement = Context.SelectFirst<Element>($"#answer{i}");
				answerElement.AddClassName(answerList[i].ToString());
				answerElement.Select(".question").SetAttribute("sprite", MiniGameImageCache.main.cachedSpritePaths[answerList[i]]);
			}

			// The starting time is kept so SetTime can scale the colour fade and find the halfway
			// point.
			defaultTime = limitTime;
			DeactiveAllPopup();
			defaultBackBehaviour.SetActive(true);
			timeText = Body.SelectFirst<Element>("#timer").GetComponent<Text>();
			StartCoroutine(SetTime());
		}

		private void LoadCharacter()
		{
			// The guard keeps repeated result popups from creating a second avatar.
			if (avatar != null)
			{
				return;
			}

			avatar = Instantiate(ItemManager.main.CurrentAvatarBehaviour, characterModel);
			avatar.transform.localPosition = Vector3.zero;
			avatar.GetComponent<Animator>().CrossFade("walk", 0.1f);
			avatar.gameObject.SetActive(true);
		}

		private void OnDisable()
		{
			if (avatar != null)
			{
				avatar.gameObject.SetActive(false);
				avatar.Destroy();
			}
		}

		private async Task OnReadyAsync()
		{
		}

		protected override void OnEnable()
		{
			base.OnEnable();
		}

		public override Task OnLoad()
		{
			// Clearing the flag makes the next OnReady fetch the game data again.
			isInitialized = false;
			return base.OnLoad();
		}

		public async Task Initialize()
		{
			itemList.Clear();
			if (Parameters.TryGetValue("boardId", out var boardId) && boardId.IsExists())
			{
				// Only the first document is used, from a list of up to 15 sorted by creation
				// date, oldest first.
				var result = await RApp.DefaultInstance.Document.GetList(boardId, 0, 15, RDocumentController.OrderBy.CREATE_DATE_ASC);
				if (!result)
				{
					SLog.Error(TAG, $"Load Document by boardId... boardId : {boardId}");
					// Returning here skips the layout activation and leaves isInitialized false,
					// so OnReady goes on with whatever info and lists it already has.
					return;
				}

				var docs = result.Result.result;
				info = JsonMapper.ToObject<CloudGameInfo>(docs[0].Content);
				layoutType = info.m_LayoutType;
				itemList = info.m_QuestionList.ToList();
				answerList = info.m_AnswerList.ToList();
			}
			else if (Parameters.TryGetValue("gameId", out var gameId) && gameId.IsExists())
			{
				var gameText = await RApp.DefaultInstance.Document.GetDocument("gameText", gameId);
				if (gameText)
				{
					var content = gameText.Result.Content;
					info = JsonMapper.ToObject<CloudGameInfo>(content);
					layoutType = info.m_LayoutType;
					itemList = info.m_QuestionList.ToList();
					answerList = info.m_AnswerList.ToList();
				}
				else
				{
					throw new System.InvalidOperationException();
				}
			}
			else
			{
				if (Parameters.TryGetValue("type", out var value) && value.IsExists())
				{
					layoutType = value.ToInt();
				}
			}

			typeObjects.SetActive(layoutType);
			isInitialized = true;
		}

		public void OnClickItem(Element elem)
		{
			// The id comes from the class name that OnReady set on this element.
			var itemNumber = elem.GetClassName(0).ToInt();
			if (answerList.Contains(itemNumber))
			{
				Context.SelectFirst($".AnswerList .{itemNumber} .question").SetActive(false);
				Context.SelectFirst<Element>($".AnswerList .{itemNumber} answer").AddClassName("correct");
				Context.SelectFirst<Element>($".AnswerList .{itemNumber} img").SetAttribute("sprite", MiniGameImageCache.main.cachedSpritePaths[itemNumber]);
				count++;
				elem.Parent.AddClassName("correct");
				// Removing the id means a second tap on the same item falls through to the wrong
				// branch and does not count twice.
				answerList.Remove(itemNumber);
				ShowRightPopup(itemNumber);
			}
			else
			{
				elem.Parent.AddClassName("wrong");
			}
		}

		private void ShowRightPopup(int itemNumber)
		{
			var spritePath = MiniGameImageCache.main.cachedSpritePaths[itemNumber];
			Context.Select("#popup .right img").SetAttribute("sprite", spritePath);
			Context.Select("#popup .right img").SetActive(true);
			Context.Select("#popup .right").SetActive(true);
		}

		public void CheckClear()
		{
			// The clock stops because isActivePopup is set, and the result then follows either
			// from the clear button or two seconds later from SetClickOff.
			if (count >= ANSWER_LENGTH)
			{
				SLog.Debug("EndGame");
				isActivePopup = true;
				defaultBackBehaviour.SetActive(false);
				Context.SelectFirst("#popup .clear").SetActive(true);
				isClear = false;
				StartCoroutine(SetClickOff());
			}
		}

		private IEnumerator SetClickOff()
		{
			// The clear button is disabled during the two-second wait, and OnClickClear runs here
			// if it has not already run.
			Context.SelectFirst<Element>("#popup .clear btn").GetComponent<Button>().interactable = false;
			yield return Waits.Wait(2);
			if (!isClear)
			{
				OnClickClear();
			}
		}

		public void OnClickPause(string value)
		{
			var onOff = value.ToBool();
			// Any open popup is closed first, and the clock resumes only when onOff is false.
			DeactiveAllPopup();
			Context.SelectFirst("#popup .stop").SetActive(onOff);
			isActivePopup = onOff;
		}

		public void OnClickClear()
		{
			isClear = true;
			DeactiveAllPopup();
			isActivePopup = true;
			Context.SelectFirst("#popup .result").SetActive(true);
			ShowResultPopup();
		}

		public void ShowHomePopup()
		{
			isActivePopup = true;
			Context.SelectFirst("#popup .home").SetActive(true);
		}

		public async Task OnClickHome()
		{
			await UIManager.main.navigator.Back();
		}

		private void DeactiveAllPopup()
		{
			// Clearing isActivePopup here lets SetTime resume counting.
			Context.Select<Element>(".popup").SetGameObjectActive(false);
			isActivePopup = false;
		}

		private IEnumerator SetTime()
		{
			for (var i = 0; i < 3; i++)
			{
				// Example: with a green channel of 1.0, a yellow channel of 0.0 and a defaultTime
				// of 60, the step is 1/30 per second, so the channel reaches yellow after 30
				// seconds.
				deltaToYellowColors[i] = (greenColors[i] - yellowColors[i]) / (defaultTime * 0.5f);
				deltaToRedColors[i] = (yellowColors[i] - redColors[i]) / (defaultTime * 0.5f);
			}

			while (true)
			{
				// When time runs out, the result is shown once and the coroutine stops.
				if (limitTime <= 0f)
				{
					limitTime = 0f;
					Context.SelectFirst("#popup .result").SetActive(true);
					ShowResultPopup();
					yield break;
				}

				if (!isActivePopup)
				{
					limitTime -= Time.deltaTime;
					for (var i = 0; i < 3; i++)
					{
						if (limitTime > defaultTime * 0.5f)
						{
							var v = clockImages[i];
							v.color -= deltaToYellowColors[i] * Time.deltaTime;
						}
						else
						{
							var v = clockImages[i];
							v.color -= deltaToRedColors[i] * Time.deltaTime;
						}
					}

					// The timer text takes the middle clock image's colour and shows whole
					// seconds, for example 12 for 12.7.
					timeText.color = clockImages[1].color;
					timeText.text = ((int)limitTime).ToString();
				}

				yield return null;
			}
		}

		private void ShowResultPopup()
		{
			// Exceptions from missing elements are logged instead of being passed up into SetTime
			// or the click handler.
			try
			{
				LoadCharacter();
				defaultBackBehaviour.SetActive(false);
				var popup = Context.SelectFirst<Element>("#popup .result");
				// Example: 3 found gives a fill of 3 / 5 = 0.6.
				popup.SelectFirst<Element>("#progress").GetComponent<Image>().fillAmount = count / (float)ANSWER_LENGTH;
				popup.SelectFirst<Element>("#result").SetAttribute("text", $"{count} / {ANSWER_LENGTH}");
				popup.SelectFirst<Element>("#countMessage").SetAttribute("text", $"{count}개 맞았어요!");
				// Example: a limitTime of 17.4 is cast to 17, and the message shows 60 - 17 = 43.
				popup.SelectFirst<Element>("#timeMessage").SetAttribute("text", $"<size=96>{60 - (int)limitTime}</size>초 걸렸어요!");
				SelectResultGrade();
			}
			catch (System.Exception e)
			{
				SLog.Error(e);
			}
		}

		private void SelectResultGrade()
		{
			var popup = Context.SelectFirst<Element>("#popup .result");
			// Counts 0–1 show "better", 2–4 show "good" and 5 shows "great"; any other count
			// leaves the grade objects unchanged.
			switch (count)
			{
				case 0:
				case 1:
					popup.Select<Element>(".better").SetActive(true);
					popup.Select<Element>(".good").SetActive(false);
					popup.Select<Element>(".great").SetActive(false);
					break;
				case 2:
				case 3:
				case 4:
					popup.Select<Element>(".better").SetActive(false);
					popup.Select<Element>(".good").SetActive(true);
					popup.Select<Element>(".great").SetActive(false);
					break;
				case 5:
					popup.Select<Element>(".better").SetActive(false);
					popup.Select<Element>(".good").SetActive(false);
					popup.Select<Element>(".great").SetActive(true);
					break;
				default: break;
			}
		}

		[Button]
		void SetTimeZero()
		{
			limitTime = 0f;
		}
	}
}
