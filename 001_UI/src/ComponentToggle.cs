/*
 * Each Space press swaps which of two pairs of behaviours is enabled, choosing the pair by whether
 * the press count in num is even or odd.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ComponentToggle : MonoBehaviour
{
    public MonoBehaviour odd1, odd2, even1, even2;

    public int num = 0;

    private void Start()
    {

    }
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // An even count turns the even pair on and the odd pair off. For example, num 0
            // enables even1 and even2, and the next press (num 1) switches back to odd1 and odd2.
            if (num % 2 == 0)
            {
                // Unassigned slots are skipped, so either pair may be partly empty.
                if (odd1 != null)
                    odd1.enabled = false;

                if (odd2 != null)
                    odd2.enabled = false;

                if (even1 != null)
                    even1.enabled = true;

                if (even2 != null)
                    even2.enabled = true;
            }
            else
            {
                if (odd1 != null)
                    odd1.enabled = true;

                if (odd2 != null)
                    odd2.enabled = true;

                if (even1 != null)
                    even1.enabled = false;

                if (even2 != null)
                    even2.enabled = false;
            }

            num++;
        }
    }

}
