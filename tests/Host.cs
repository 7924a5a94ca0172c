/*
 * Fakes physics for tests: creates tagged objects with colliders, delivers contacts to both
 * parties by SendMessage, and finds children by tag, name or component.
 */
using System.Linq;
using UnityEngine;

// Sends contacts to both sides, as Unity's physics would.
static class Host
{
    public static void Collide(Component a, GameObject b, string message = "OnCollisionEnter")
    {
        a.gameObject.SendMessage(message, new Collision(b));
        b.SendMessage(message, new Collision(a.gameObject));
    }

    public static GameObject Thing(string tag, Transform parent = null)
    {
        GameObject thing = new GameObject(tag) { tag = tag };
        thing.AddComponent<Collider>();
        thing.transform.parent = parent;
        return thing;
    }

    public static Transform[] Children(Transform folder, string tag)
    {
        return folder.Cast<Transform>().Where(t => t.CompareTag(tag)).ToArray();
    }

    public static T Child<T>(Component parent, string name = null)
    {
        // Returns the first matching child holding a T; LINQ First throws when none does, and a
        // null name matches every child.
        return parent.transform.Cast<Transform>().Where(t => name == null || t.gameObject.name == name)
            .Select(t => t.GetComponent<T>()).First(c => c != null);
    }
}
