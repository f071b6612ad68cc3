/*
 * Moves the camera along direction at startup until targetObject renders, storing the start as
 * zoomIn and the position found as zoomOut. After that, Update eases between the two, pulling out
 * while the trigger text reads "deal" or a split is in play. secondCam copies every position
 * change.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ZoomOutUntilObjectInSight : MonoBehaviour
{
    public Renderer targetObject;
    public Vector3 direction;
    public float zoomSpeed = 10f;
    public Text txtTrigger;
    public Transform secondCam;
    Vector3 zoomOut;
    Vector3 zoomIn;

    Player _player;

    bool initDone = false;

    IEnumerator Start()
    {
        _player = FindObjectOfType<Player>();

        zoomIn = transform.position;

        // Renderer.isVisible turns true once any camera renders the object; the camera takes one
        // step per frame along direction in its own local space.
        while(!targetObject.isVisible)
        {
            transform.Translate(direction, Space.Self);

            secondCam.position = transform.position;
            
            yield return new WaitForEndOfFrame();
        }

        zoomOut = transform.position;
        // Update stays idle until this search has finished and both end points are known.
        initDone = true;
    }

    void Update()
    {
        if (!initDone)
        {
            return;
        }

        if (!IsZoomedFar())
        {
            if (Vector3.Distance(transform.position, zoomIn) > .01f)
            {
                // Each frame covers deltaTime * zoomSpeed of the remaining distance, e.g. 10 *
                // 0.016 = 0.16, and movement stops within 0.01 of the target.
                transform.position = Vector3.Lerp(transform.position, zoomIn, Time.deltaTime * zoomSpeed);

                secondCam.position = transform.position;
            }
        }
        else
        {
            if (Vector3.Distance(transform.position, zoomOut) > .01f)
            {
                transform.position = Vector3.Lerp(transform.position, zoomOut, Time.deltaTime * zoomSpeed);
                
                secondCam.position = transform.position;
            }
        }
    }

    bool IsZoomedFar()
    {
        // The text is lowercased before the comparison, so "Deal" and "DEAL" both match.
        return txtTrigger.text.ToLower() == "deal" || _player.IsSplitGame();
    }
}
