using UnityEngine;

public class SequentialTabController : MonoBehaviour
{
	public GameObject[] tabs;
	public int tabIndex;
	// Start is called before the first frame update
	void Start()
	{
		tabIndex = 0;
		ActivePage(0);
	}

	// Update is called once per frame
	void Update()
	{

	}
	
	/// <summary>
	/// Wraps around: from the last page it goes back to page 0.
	/// </summary>
	public void SwitchNextPage()
	{
		// With an empty tabs array tabIndex stays 0 and nothing is shown.
		if (tabIndex < tabs.Length - 1)
		{
			tabIndex++;
            ActivePage(tabIndex);
		}
		else
		{
			tabIndex = 0;
			ActivePage(tabIndex);
		}
	}

	void ActivePage(int index)
	{
		for (int i = 0; i < tabs.Length; i++)
		{
			if (i == index)
			{
				tabs[i].SetActive(true);
			}
			else
			{
				tabs[i].SetActive(false);
			}
		}
	}
}
