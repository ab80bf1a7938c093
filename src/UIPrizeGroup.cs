/*
 * Rebuilds a row of prize icons on each Init call. The clones from the previous call are destroyed
 * first, then the template is hidden and cloned once for each non-null prize, beside the template.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of prize icons made from a template beside it.
/// </summary>
public class UIPrizeGroup : MonoBehaviour
{
    [SerializeField] private UIPrizeItem itemTemplate;

    private List<GameObject> made = new List<GameObject>();

    public void Init(List<Prize> prizes)
    {
        foreach (GameObject go in made)
            Destroy(go);
        made.Clear();
        if (prizes == null || itemTemplate == null)
            return;

        itemTemplate.gameObject.SetActive(false);
        for (int i = 0; i < prizes.Count; i++)
        {
            Prize prize = prizes[i];
            if (prize == null)
                continue;
            GameObject go = Instantiate(itemTemplate.gameObject);
            go.transform.SetParent(itemTemplate.transform.parent, false);
            // The dash shows after every prize except the one at the last index. If that last
            // prize is null, the last item shown still has its dash.
            go.GetComponent<UIPrizeItem>().Fill(IconConfig.Instance.GetIcon(prize.TypeID), prize.Count, i != prizes.Count - 1);
            go.SetActive(true);
            made.Add(go);
        }
    }
}
