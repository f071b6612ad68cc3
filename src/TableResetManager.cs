/*
 * Animates the end-of-round sweep. Cleanup moves every registered chip toward playerChips when its
 * stack won, or toward chipTray otherwise. After DELAY seconds the cards move to the discard pile,
 * and then everything is shown again and the static done callback fires. Objects register through
 * static methods, so the lists and flags are static and Start must run before any Add or Cleanup
 * call.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableResetManager : MonoBehaviour
{
    [HideInInspector]
    public delegate void Done();

    public GameObject chipTray;
    public GameObject playerChips;

    public GameObject discardPile;

    public ChipManager chipManager;

    static TableResetManager instance;

    static List<GameObject> cards;
    static List<GameObject> chips;

    /// <summary>
    /// The chip phase runs first; while both flags are set, Update moves chips.
    /// </summary>
    static bool cleanupCards = false;
    static bool cleanupChips = false;

    public float SPEED = 10f;
    public float DELAY = 10f;

    static public Done done;

    void Start()
    {
        instance = this;
        cards = new List<GameObject>();
        chips = new List<GameObject>();
    }

    static public void AddCard(GameObject card)
    {
        cards.Add(card);
    }

    static public void RemoveCard(GameObject card)
    {
        cards.Remove(card);
    }

    static public void AddChip(GameObject chip)
    {
        chips.Add(chip);
    }

    static public void RemoveChip(GameObject chip)
    {
        chips.Remove(chip);
    }

    static public void Cleanup()
    {
        // Plays this object's sound and starts only the chip phase; the card phase follows from
        // Update.
        instance.GetComponent<AudioSource>().Play();
        cleanupChips = true;
    }

    /// <summary>
    /// Called by name through Invoke once every chip has arrived.
    /// </summary>
    void CleanupCards()
    {
        cleanupCards = true;
    }

    void Update()
    {
        if (cleanupCards || cleanupChips)
        {
            var objectsToMove = cards;
            var targetObject = discardPile;

            if (cleanupChips)
            {
                objectsToMove = chips;
            }

            bool isAllMoved = true;

            foreach (var obj in objectsToMove)
            {
                if (cleanupChips)
                {
                    foreach (var stack in chipManager.stacks)
                    {
                        if (stack.ContainsChip(obj))
                        {
                            // targetObject is declared outside the loop, so a chip found in no
                            // stack moves to the previous chip's target.
                            targetObject = stack.isWinningStack ? playerChips : chipTray;
                            break;
                        }
                    }
                }

                float step = SPEED * Time.deltaTime;
                // MoveTowards advances at most SPEED * deltaTime per frame and stops at the target
                // without overshooting.
                obj.transform.position = Vector3.MoveTowards(obj.transform.position, targetObject.transform.position, step);

                // Objects within 0.05 units are hidden but stay in the list and are checked again
                // on later frames.
                if (Vector3.Distance(obj.transform.position, targetObject.transform.position) > .05f)
                {
                    isAllMoved = false;
                }
                else
                {
                    obj.SetActive(false);
                }
            }

            // Also true for an empty list, so with no chips the card delay starts at once.
            if (isAllMoved)
            {
                // Dispose of chips
                if (cleanupChips)
                {
                    cleanupChips = false;
                    Invoke("CleanupCards", DELAY);
                    return;
                }

                // Every registered card and chip is shown again, where the sweep left it, before
                // done runs.
                foreach (var card in cards)
                {
                    card.SetActive(true);
                }

                foreach (var chip in chips)
                {
                    chip.SetActive(true);
                }

                cleanupCards = false;

                // Runs once, when the card phase finishes.
                done();
            }
        }
    }
}
