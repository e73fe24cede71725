/*
 * Hides and locks the cursor at start. A click locks it again while timeScale is above zero, and
 * Escape toggles the lock.
 */
using UnityEngine;

public class LockMouse : MonoBehaviour {
	private void Start()
	{
		Cursor.visible = false;
		LockCursor(true);
	}

	void Update()
	{
		if (Input.GetMouseButtonDown(0) && Time.timeScale > 0.0f) {
			LockCursor(true);
		}

		if (Input.GetKeyDown(KeyCode.Escape)) {
			LockCursor(Cursor.lockState != CursorLockMode.Locked);
		}
	}
	public void LockCursor(bool lockCursor)
	{
		Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
	}
}
