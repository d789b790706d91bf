using UnityEngine;

namespace UI {
	/*
	 * Implement this interface in sibling or child components for the
	 * UICanvasController to receive drag input changes. 
	 * Useful for things like free look input.
	 */
	public interface ICanvasDragInputListener {
		/// <summary>
		/// Drag changes arrive from UICanvasController as a Vector3, not a Vector2.
		/// </summary>
		void OnDrag(Vector3 value);
	}
}
