// Stand-in for NGUI's UILabel: keeps its text (and, from UIWidget, colour and pivot).
public class UILabel : UIWidget
{
	public string text = "";
	public bool password;
}
