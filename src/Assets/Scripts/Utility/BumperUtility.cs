/*
 * Shows a floating "+count" label near a source object: the public method starts a coroutine on
 * the main manager, which waits the delay, spawns the bump prefab under the UI root just below the
 * source, then drifts it down and fades its text over 100 frames before destroying it.
 */
using UnityEngine;
using System.Collections;
using TMPro;

public static class BumperUtility
{
    public static void ShowResourceBump(GameObject source, int count, float delay = 0)
    {
        MainManager.instance.StartCoroutine(_ShowResourceBump(source, count, delay));
    }

    private static IEnumerator _ShowResourceBump(GameObject source, int count, float delay)
    {
        // With a zero or negative count nothing is shown and the delay is not waited.
        if (count > 0)
        {
            yield return new WaitForSeconds(delay);

            GameObject obj = GameObject.Instantiate(PrefabStore.store.headerResourceBump);
            obj.transform.SetParent(MainManager.uiManager.uiGO.transform, true);
            obj.transform.localScale = new Vector3(1f, 1f, 1f);

            obj.transform.position = source.transform.position + 26f * Vector3.down;

            TMP_Text text = obj.GetComponentInChildren<TMP_Text>();
            text.text = "+" + count;

            float alpha = 1.0f;
            for (int i = 0; i < 100; ++i)
            {
                obj.transform.position += 0.2f * Vector3.down;
                Color color = text.color;
                alpha -= 0.01f;
                color.a = alpha;
                text.color = color;
                yield return null;
            }
            GameObject.Destroy(obj);
        }
    }
}
