using UnityEngine;

/// <summary>
/// Debug helper: R cycles the male figure's parts and materials, F the female figure's.
/// </summary>
public class togglerUI : MonoBehaviour {
	/*
	A test script meant for simple clicking of the R key to CYCLE HEADS

	toggle KitBash_Female  to cycle through heads
	*/
	GameObject theTogglerMale;
	GameObject theTogglerFemale;
	// Use this for initialization
	void Start () {

		theTogglerMale = GameObject.Find("KitBash_Male");
		theTogglerFemale = GameObject.Find("KitBash_Female");

		print("I am an Male Toggler");
		print(theTogglerMale);


	}
	
	// Update is called once per frame
	void Update () {

		if (Input.GetKeyDown(KeyCode.R))
		{
			print(" R key is held down");

			UNOObjectToggler[] ObjectToggle = theTogglerMale.GetComponents<UNOObjectToggler>();
			UNOMaterial_Swapper[] MaterialSwap = theTogglerMale.GetComponents<UNOMaterial_Swapper>();

			foreach (var script in ObjectToggle)
			{
				// Range is evaluated on every loop test, so the number of steps is random and
				// usually fewer than four.
				for (int i = 0; i < UnityEngine.Random.Range(0, 5); i++)
				{
					script.Next();
				}
			}

			foreach (var script in MaterialSwap)
			{
					for (int i = 0; i < UnityEngine.Random.Range(0, 5); i++)
				{
					script.Next();
				}
			}
		}

		if (Input.GetKeyDown(KeyCode.F))
		{
			print(" R key is held down");

			UNOObjectToggler[] ObjectToggle = theTogglerFemale.GetComponents<UNOObjectToggler>();
			UNOMaterial_Swapper[] MaterialSwap = theTogglerFemale.GetComponents<UNOMaterial_Swapper>();

			foreach (var script in ObjectToggle)
			{
				for (int i = 0; i < UnityEngine.Random.Range(0, 5); i++)
				{
					script.Next();
				}
			}

			foreach (var script in MaterialSwap)
			{
				for (int i = 0; i < UnityEngine.Random.Range(0, 5); i++)
				{
					script.Next();
				}
			}
		}


    }
}
