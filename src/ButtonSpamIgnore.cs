/*
 * Component whose Start and Update methods have empty bodies.
 */
using UnityEngine;

public class ButtonSpamIgnore : MonoBehaviour
{
	void Start()
	{
		
	}

	void Update()
	{
		
	}
}
