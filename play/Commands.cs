using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>One typed line is one touch: click NAME, slide NAME VALUE, stick X Z (move), look X Y (camera), wait SECONDS, screen, show NAME, quit.</summary>
public static class Commands
{
    static float ParseFloat(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static T Find<T>(string name) where T : Component =>
        UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => c.gameObject.activeInHierarchy && c.name == name);

    public static bool Run(string line, TextWriter output)
    {
        var w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return true;
        switch (w[0])
        {
            case "quit": return false;
            case "wait": EngineHost.RunSeconds(ParseFloat(w[1])); break;
            case "click":
                var b = Find<Button>(w[1]);
                if (b == null) output.WriteLine("no button " + w[1] + " on the screen");
                else if (!b.interactable) output.WriteLine(w[1] + " is not interactable");
                else b.onClick.Invoke();
                break;
            case "slide":
                var s = Find<Slider>(w[1]);
                if (s == null) output.WriteLine("no slider " + w[1] + " on the screen");
                else s.value = ParseFloat(w[2]);
                break;
            case "stick": Player.Instance.stick = new Vector2(ParseFloat(w[1]), ParseFloat(w[2])); break;
            case "look":
                var x = ParseFloat(w[1]); var y = ParseFloat(w[2]);
                ControlsPanel.Instance.active = x != 0 || y != 0;
                ControlsPanel.Instance.currentVector = new Vector3(x, y, 0);
                break;
            case "screen": Screen(output); break;
            case "show": Show(string.Join(" ", w.Skip(1)), output); break;
            default: output.WriteLine("unknown: " + w[0]); break;
        }
        return true;
    }

    /// <summary>What the eye sees of each object of that name in the world: place, turn, material, which children are on.</summary>
    static void Show(string name, TextWriter o)
    {
        foreach (var t in UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name))
            o.WriteLine("object " + name + " at " + t.position + " turned " + t.eulerAngles + (t.GetComponent<Renderer>() is Renderer r && r.sharedMaterial != null ? " material " + r.sharedMaterial.name + " shader " + r.sharedMaterial.shader?.name : "")
                + " children " + string.Join(", ", Enumerable.Range(0, t.childCount).Select(i => t.GetChild(i)).Select(c => c.name + (c.gameObject.activeSelf ? "" : " (off)") + " at " + c.position)));
    }

    static void Screen(TextWriter o)
    {
        var canvas = UIController.Instance;
        if (canvas == null) { o.WriteLine("(no canvas yet)"); return; }
        foreach (var t in canvas.GetComponentsInChildren<Text>()) o.WriteLine("text  " + t.name + ": " + t.text);
        foreach (var i in canvas.GetComponentsInChildren<Image>())
            o.WriteLine("image " + i.name + (i.GetComponent<Button>() is Button b ? (b.interactable ? " [button]" : " [button, off]") : "") + " fill " + i.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
        // The world in view: every animal within 30 m of the player and how it fares.
        foreach (var a in UnityEngine.Object.FindObjectsOfType<Animal>())
            if (Player.Instance != null && a != Player.Instance && Vector3.Distance(a.transform.position, Player.Instance.transform.position) < 30)
                o.WriteLine("animal " + a.name + " (" + a.side + ") at " + a.transform.position + (a.GetAbility<Health>() is Health h ? " health " + h.Value.ToString("0.#", CultureInfo.InvariantCulture) + "/" + h.maxValue : ""));
        if (Player.Instance != null)
            o.WriteLine("player at " + Player.Instance.transform.position + " facing " + Player.Instance.transform.eulerAngles.y.ToString("0", CultureInfo.InvariantCulture));
    }
}
