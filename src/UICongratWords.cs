/*
 * Shows a short coloured praise word after merges, choosing the word from the merge count.
 * ShowCongratWord ignores requests while a word is on screen. It schedules
 * ShowCongratWordFinishHandler 1.8 s later to hide the canvas and clear the busy flag.
 */
using UnityEngine;
using UnityEngine.UI;
using ZKWCryptoPlayerPrefs;

public class UICongratWords : MonoBehaviour
{
	private static UICongratWords _instance;
	public static UICongratWords Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<UICongratWords>();
			}

			return _instance;
		}
	}

	[Space(3)][Header("UI CongratWords:")]
	public GameObject CanvasCongratWord;
	public Text CongratWordText;
	public Animator CongratWordAnimator;

	private bool IsRunningAnimation = false;

	private string[] wordsList1 = {"AMAZING!", "COOL!"};
	private string[] wordsColorsList1 = {"#7500C0", "#C0003F"};

	/// <summary>
	/// Starts at -1 so the first increment gives index 0; two-merge words then cycle AMAZING!,
	/// COOL!, AMAZING!, and so on.
	/// </summary>
	private int orderIndex1 = -1;

	private string[] wordsList2 = {"SUPER!", "FANTASTIC!", "MARVELOUS! ", "EXTRAORDINARY!"};
	private string[] wordsColorsList2 = {"#004CF7", "#00976E", "#EB4D00", "#EB4D00"};

	void Awake ()
	{
		_instance = this;	
	}

	public void CheckAndShowCongratWordByCountMerges (int count)
	{
		// Counts below 2 show nothing.
		if (count == 2)
		{
			orderIndex1++;

			if (orderIndex1 >= wordsList1.Length)
			{
				orderIndex1 = 0;
			}

			ShowCongratWord (wordsList1[orderIndex1], wordsColorsList1[orderIndex1]);
		}
		else if (count >= 3 && count <= 5)
		{
			// A count of 3 maps to SUPER!, 4 to FANTASTIC! and 5 to MARVELOUS!. Counts of 6 or
			// more always use the last entry.
			int index = count - 3;

			ShowCongratWord (wordsList2[index], wordsColorsList2[index]);
		}
		else if (count >= 6)
		{
			int index = wordsList2.Length - 1;

			ShowCongratWord (wordsList2[index], wordsColorsList2[index]);
		}
	}

	void ShowCongratWord (string word, string hexString)
	{
		// A word requested while another is showing is dropped, not queued; for count 2 the
		// rotation index has still advanced.
		if (IsRunningAnimation)
		{
			return;
		}

		IsRunningAnimation = true;

		Color newCol;

		ColorUtility.TryParseHtmlString (hexString,out newCol);

		CongratWordText.color = newCol;

		CongratWordText.text = word;

		CanvasCongratWord.SetActive(true);

		// Rewinding to Idle first makes the show trigger start from the beginning even if the
		// animator was mid-state.
		CongratWordAnimator.Play("Idle", -1, 0f);
		CongratWordAnimator.SetTrigger("show1");

		// Invoke looks the handler up by its string name, so renaming that method stops the canvas
		// from ever hiding.
		Invoke ("ShowCongratWordFinishHandler", 1.8f);
	}

	public void ShowCongratWordFinishHandler()
	{
		CongratWordAnimator.Play("Idle", -1, 0f);
		CongratWordAnimator.StopPlayback ();

		CanvasCongratWord.SetActive(false);

		IsRunningAnimation = false;
	}
}
