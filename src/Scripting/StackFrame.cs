namespace WindowsUI.Scripting
{
}
