/*
 * Runs the three in-game booster buttons and the paid continue through one shared boosterState
 * field. A booster click first resets BoostersAnimation if it exists. On a booster's first ever
 * click it only shows that booster's explanation dialog. After that, clicking the armed booster
 * cancels it, clicking another booster while one is armed is ignored, and from None the booster is
 * armed if the balance covers its price; otherwise the shop opens. Arming only shrinks the button
 * and notifies the item controller. The public Apply methods debit the coins, double the price,
 * refresh the labels and return the state to None.
 */
using UnityEngine;
using UnityEngine.UI;
using ZKWCryptoPlayerPrefs;

public class UIBoosterManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; the Instance getter falls back to FindObjectOfType if it is read before any
	/// Awake has run.
	/// </summary>
	private static UIBoosterManager _instance;

	/// <summary>
	/// None means nothing is armed. At most one Turn state holds at a time, because a click made
	/// while another booster is armed returns early.
	/// </summary>
	public enum BoosterState {GamersBoosterTurnBooster1, GamersBoosterTurnBooster2, GamersBoosterTurnBooster3, None};

	[Space(3)][Header("UI BoosterTutorial:")]
	public GameObject UIBoosterTutorialQuestionImage1;
	public GameObject UIBoosterTutorialQuestionImage2;
	public GameObject UIBoosterTutorialQuestionImage3;

	[Space(3)][Header("UI Buttons in GamePlayScreen:")]
	public GameObject Booster1ButtonGO;
	public GameObject Booster2ButtonGO;
	public GameObject Booster3ButtonGO;

	[Header("Boosters Prices TextFields:")]
	public Text booster1PriceText;
	public Text booster2PriceText;
	public Text booster3PriceText;

	public BoosterState boosterState = BoosterState.None;

	/// <summary>
	/// Each field holds a different subclass behind the shared base type, so the Activate, Cancel
	/// and Apply methods below make the same three calls on whichever controller matches.
	/// </summary>
	UIBoosterItemController uiBoosterItemController1 = new UIBoosterItemController1();
	UIBoosterItemController uiBoosterItemController2 = new UIBoosterItemController2();
	UIBoosterItemController uiBoosterItemController3 = new UIBoosterItemController3();

	[Header("Boosters Prices:")]
	public int booster1Price = 100;
	public int booster2Price = 200;
	public int booster3Price = 300;
	public int continuePrice = 450;

	/// <summary>
	/// Cleared by ApplyContinue; this class never reads it or sets it back to true.
	/// </summary>
	public bool isFirstUsegeContinueInCurrentSession = true;

	public static UIBoosterManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UIBoosterManager>();
			}

			return _instance;
		}
	}

	void Awake()
	{
		_instance = this;
	}

	BoosterState GetState()
	{
		return boosterState;
	}

	void ChangeState(BoosterState value)
	{
		boosterState = value;
	}

	public void OnClickStoreButton()
	{
		DialogController.instance.ShowDialog (DialogType.Shop, DialogShow.STACK);
	}

	public void UpdateUIBoosterTutorialQuestionImages()
	{
		// A question image is shown for each booster whose tutorial flag is still false.
		UIBoosterTutorialQuestionImage1.SetActive(!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType1));
		UIBoosterTutorialQuestionImage2.SetActive(!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType2));
		UIBoosterTutorialQuestionImage3.SetActive(!Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType3));
	}

	void ShowUIBoosterTutorial(BoosterType boosterType)
	{
		// Stored before the dialog is opened, so the selected booster id is already in place when
		// it shows.
		Prefs.selectedBoosterId = (int)boosterType;
		UpdateUIBoosterTutorialQuestionImages();
		DialogController.instance.ShowDialog (DialogType.BoosterExplanation, DialogShow.STACK);
	}

	public void OnBooster1ButtonClick()
	{
		if (BoostersAnimation.Instance!=null)
		{
			// Runs on every click, including the tutorial-only first click.
			BoostersAnimation.Instance.ResetPosition();
		}

		// The first click only marks the tutorial as seen and shows the explanation. It neither
		// arms nor charges, so the player must click again to use the booster.
		if (Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType1)==false)
		{
			Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType1, true);

			ShowUIBoosterTutorial(BoosterType.BoosterType1);

			return;
		}

		BoosterState state = GetState();

		// Clicking the booster that is already armed disarms it.
		if (state == BoosterState.GamersBoosterTurnBooster1)
		{
			CancelBooster1();
			return;
		}

		// A different booster is armed, so the click is ignored rather than switching boosters.
		if (state == BoosterState.GamersBoosterTurnBooster1 || state == BoosterState.GamersBoosterTurnBooster2 || state == BoosterState.GamersBoosterTurnBooster3)
		{
			return;
		}

		int balance = CurrencyController.GetBalance();

		// This only checks that the price is covered; nothing is debited until ApplyBooster1. For
		// example, a balance of 150 can arm booster 1 at 100 but sends a click on booster 2 (200)
		// to the shop.
		if (balance >= booster1Price)
		{
			ChangeState(BoosterState.GamersBoosterTurnBooster1);

			ActivateBooster1();
		}
		else
		{
			OnClickStoreButton();
		}
	}

	public void OnBooster2ButtonClick()
	{
		if (BoostersAnimation.Instance!=null)
		{
			BoostersAnimation.Instance.ResetPosition();
		}

		if (Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType2)==false)
		{
			Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType2, true);

			ShowUIBoosterTutorial(BoosterType.BoosterType2);

			return;
		}

		BoosterState state = GetState();

		if (state == BoosterState.GamersBoosterTurnBooster2)
		{
			CancelBooster2();
			return;
		}

		if (state == BoosterState.GamersBoosterTurnBooster1 || state == BoosterState.GamersBoosterTurnBooster2 || state == BoosterState.GamersBoosterTurnBooster3)
		{
			return;
		}

		int balance = CurrencyController.GetBalance();

		if (balance >= booster2Price)
		{
			ChangeState(BoosterState.GamersBoosterTurnBooster2);

			ActivateBooster2();
		}
		else
		{
			OnClickStoreButton();
		}
	}

	public void OnBooster3ButtonClick()
	{
		if (BoostersAnimation.Instance!=null)
		{
			BoostersAnimation.Instance.ResetPosition();
		}

		if (Prefs.GetBoosterTutorialStateByType(BoosterType.BoosterType3)==false)
		{
			Prefs.SetBoosterTutorialStateByType(BoosterType.BoosterType3, true);

			ShowUIBoosterTutorial(BoosterType.BoosterType3);

			return;
		}

		BoosterState state = GetState();

		if (state == BoosterState.GamersBoosterTurnBooster3)
		{
			CancelBooster3();
			return;
		}

		if (state == BoosterState.GamersBoosterTurnBooster1 || state == BoosterState.GamersBoosterTurnBooster2 || state == BoosterState.GamersBoosterTurnBooster3)
		{
			return;
		}

		int balance = CurrencyController.GetBalance();

		if (balance >= booster3Price)
		{
			ChangeState(BoosterState.GamersBoosterTurnBooster3);

			ActivateBooster3();
		}
		else
		{
			OnClickStoreButton();
		}
	}

	public void OnContinueButtonClick()
	{
		// Unlike the boosters, a continue is checked and charged in a single step, with no armed
		// state.
		if (CurrencyController.GetBalance() >= continuePrice)
		{
			ApplyContinue();
		}
		else
		{
			OnClickStoreButton();
		}
	}

	public void UIUpdateBoosterPrices()
	{
		booster1PriceText.text = booster1Price.ToString();
		booster2PriceText.text = booster2Price.ToString();
		booster3PriceText.text = booster3Price.ToString();
	}

	/// <summary>
	/// Scaling the button to 85% marks it as armed; CancelBooster1 and ApplyBooster1 restore the
	/// scale to 1.
	/// </summary>
	void ActivateBooster1()
	{
		print("[ActivateBooster1]");

		Booster1ButtonGO.transform.localScale = new Vector3(0.85f,0.85f,1f);

		uiBoosterItemController1.ActivateBooster();
	}

	public void CancelBooster1()
	{
		print("[CancelBooster1]");

		Booster1ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController1.CancelBooster();

		ChangeState(BoosterState.None);
	}

	public void ApplyBooster1()
	{
		print("[ApplyBooster1]");

		// The debit uses the price before doubling: the first use costs 100 and the next costs
		// 200.
		CurrencyController.DebitBalance(booster1Price);

		booster1Price *= 2;

		UIUpdateBoosterPrices();

		Booster1ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController1.ApplyBooster();

		ChangeState(BoosterState.None);
	}

	void ActivateBooster2()
	{
		print("[ActivateBooster2]");

		Booster2ButtonGO.transform.localScale = new Vector3(0.85f,0.85f,1f);

		uiBoosterItemController2.ActivateBooster();
	}

	public void CancelBooster2()
	{
		print("[CancelBooster2]");

		Booster2ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController2.CancelBooster();

		ChangeState(BoosterState.None);
	}

	public void ApplyBooster2()
	{
		print("[ApplyBooster2]");

		CurrencyController.DebitBalance(booster2Price);

		booster2Price *= 2;

		UIUpdateBoosterPrices();

		Booster2ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController2.ApplyBooster();

		ChangeState(BoosterState.None);
	}

	void ActivateBooster3()
	{
		print("[ActivateBooster3]");

		Booster3ButtonGO.transform.localScale = new Vector3(0.85f,0.85f,1f);

		uiBoosterItemController3.ActivateBooster();
	}

	public void CancelBooster3()
	{
		print("[CancelBooster3]");

		Booster3ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController3.CancelBooster();

		ChangeState(BoosterState.None);
	}

	public void ApplyBooster3()
	{
		print("[ApplyBooster3]");

		CurrencyController.DebitBalance(booster3Price);

		booster3Price *= 2;

		UIUpdateBoosterPrices();

		Booster3ButtonGO.transform.localScale = new Vector3(1f,1f,1f);

		uiBoosterItemController3.ApplyBooster();

		ChangeState(BoosterState.None);
	}

	void ApplyContinue()
	{
		print("[ApplyContinue]");

		CurrencyController.DebitBalance(continuePrice);

		continuePrice *= 2;

		// Refreshes only the three booster labels; continuePrice has no label in this class.
		UIUpdateBoosterPrices();

		isFirstUsegeContinueInCurrentSession = false;

		ApplyContinueAlgorithm ();
	}

	public void ApplyContinueAlgorithm()
	{
		print("[ApplyContinueAlgorithm]");

		if (Game.Instance!=null)
		{
			Game.Instance.UIContinueForCoins();
		}
	}
}
