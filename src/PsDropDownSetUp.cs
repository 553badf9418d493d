using UnityEngine;
using UnityEngine.UI;

public class PsDropDownSetUp : MonoBehaviour
{
    private Dropdown patternDropdown;

    // Start is called before the first frame update
    void Start()
    {
        patternDropdown = gameObject.GetComponent<Dropdown>();
        // Appends patterns 9 to 63 after any options set in the Inspector, giving 55 extra
        // entries.
        for (int i = 9; i <= 63; i++)
        {
            patternDropdown.options.Add(new Dropdown.OptionData() { text = i.ToString() });
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
