/*
 * Component that only carries one integer set on its object.
 */
using UnityEngine;

public class UIParameter : MonoBehaviour {

    public int value;
}
