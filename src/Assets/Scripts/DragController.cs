/*
 * Lets a UI control be dragged and saves its drop position per controlId in storage. A stored zero
 * position falls back to defaultPosition at start.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragController : MonoBehaviour, IDragHandler,IEventSystemHandler,IBeginDragHandler,IEndDragHandler{

	private 	Vector3	shift=Vector3.zero;
	private 	Vector3	startDragPosition=Vector3.zero;
	public 		string  controlId;
	public 	Vector2 defaultPosition;
	public 	float 	minShift = 15f;
	
	public void Start(){
		Vector2 pos = SESSION.sm.GetControlPosition (controlId);
		if (pos == Vector2.zero) {
			pos = defaultPosition;
		}
		this.GetComponent<RectTransform>().anchoredPosition=pos;
	}

	public void OnBeginDrag(PointerEventData eventData) {
		// Keeps the offset between the control and the pointer so the grabbed point stays under
		// it.
		shift = transform.position - Input.mousePosition;
		startDragPosition=Input.mousePosition;
	}
	
	public void OnDrag(PointerEventData eventData) {
			transform.position = Input.mousePosition+shift;
			// Past minShift pixels from the start, the control stops blocking raycasts so targets
			// beneath it receive pointer events.
			if(Vector3.Distance(Input.mousePosition,startDragPosition)>minShift){
				this.GetComponent<CanvasGroup>().blocksRaycasts=false;
			}
	}
	
	public void OnEndDrag(PointerEventData eventData) {

		this.GetComponent<CanvasGroup>().blocksRaycasts=true;
		Vector2 oldPosition=SESSION.sm.GetControlPosition (controlId);
		Vector2 lastPosition=this.GetComponent<RectTransform>().anchoredPosition;

		// Short moves snap back: with minShift 15, a drop 10 units from the stored position
		// restores that position.
		if (Vector2.Distance (lastPosition, oldPosition) < minShift) {
			lastPosition=oldPosition;
		}

		SESSION.sm.SetControlPosition(controlId, lastPosition);

		this.GetComponent<RectTransform>().anchoredPosition=lastPosition;
		defaultPosition=lastPosition;
	}
	
	public void OnDrop(PointerEventData eventData) {
		this.GetComponent<CanvasGroup>().blocksRaycasts=true;
	}
}
