using UnityEngine;

// パネルのColliderアタッチ用　
public class DralaVanPanelColl : MonoBehaviour
{

	// 親
	public DralaVanPanel panel = null;

};
