/*
 * The form's side of a conversion: finishConvert shows the user, in the status text, that the
 * conversion has ended.
 */
using UnityEngine;
using UnityEngine.UI;

public class SaveLoad : MonoBehaviour
{
	public Text status;

	public void finishConvert()
	{
		status.text = "Conversion finished.";
		print(status.text);
	}
}
