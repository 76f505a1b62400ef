// Stand-in for NGUI's UILabel (headless): a widget that keeps its text (the host's `screen` prints it).
public class UILabel : UIWidget
{
    public string text = "";
}
