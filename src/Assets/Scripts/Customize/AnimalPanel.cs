/*
 * Holds four inspector-assigned labels for one animal panel.
 */
using UnityEngine;

public class AnimalPanel : MonoBehaviour
{
	[SerializeField] private UILabel lbName;
	[SerializeField] private UILabel lbAffinity;
	[SerializeField] private UILabel lbLevel;
	[SerializeField] private UILabel lbEat;
}
