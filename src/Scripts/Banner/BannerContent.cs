/*
 * Shows one banner. SetDataCoroutine downloads the image from image_path and then sets
 * finishSetting, which Banner waits on. OnClickContent, OnPressBanner and OnReleaseBanner forward
 * to the target object by method name with SendMessage.
 */
using UnityEngine;
using System.Collections;

public class BannerContent : MonoBehaviour {
	
	[SerializeField]
	private UITexture bannerImg = null;

	[SerializeField]
	private BoxCollider contentCollider;
	
	private Data_banner data;

	private GameObject target;

	public bool finishSetting{
		get;
		private set;
	}
	
	public int dispNo {
		get;
		private set;
	}
	
	// Use this for initialization
	void Awake () {
		finishSetting = false;
	}
	
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
	
	}
	
	public IEnumerator SetDataCoroutine(Data_banner bannerData, GameObject messageTarget){
		this.data = bannerData;

		target = messageTarget;

		WWW www = new WWW(data.image_path);

		yield return www;
		bannerImg.mainTexture = www.texture;
		www.Dispose();
		this.finishSetting = true;
	}
	
	/// <summary>
	/// Image and collider get the same size, so the touch area matches the picture.
	/// </summary>
	public void SetSize(Vector3 size){
		bannerImg.gameObject.transform.localScale = size;
		this.contentCollider.size = size;
	}

	private void OnClickContent(){
		// link_url is the message argument; target is only set once SetDataCoroutine has run.
		target.SendMessage("OnClickContent", data.link_url);
	}
	
	private void OnPressBanner(){
		target.SendMessage("OnPressBanner");
	}
	
	private void OnReleaseBanner(){
		target.SendMessage("OnReleaseBanner");
	}
	
	public void SetDispNo(int no){
		dispNo = no;
	}
}
