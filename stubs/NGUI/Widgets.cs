// Stand-in for the outside UI widget library: widgets that hold what is set on them. Nothing is
// drawn; a widget's layout is the host's, so MarkAsChanged has nothing to rebuild.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public int width { get; set; }
    public int height { get; set; }
    public void MarkAsChanged() { }
}

public class UILabel : UIWidget
{
    public string text { get; set; }
}

public class UIAtlas : MonoBehaviour
{
}

public class UISprite : UIWidget
{
    public UIAtlas atlas { get; set; }
    public string spriteName { get; set; }
    public void SetDirty() { MarkAsChanged(); }
}

public class UIButton : MonoBehaviour
{
    public bool isEnabled { get; set; } = true;
    public string normalSprite { get; set; }
    public string hoverSprite { get; set; }
    public string pressedSprite { get; set; }
}

public abstract class UITweener : MonoBehaviour
{
}

public class TweenScale : UITweener
{
}

public class UISlider : UIWidget
{
    public float value { get; set; }
}
