namespace RalvaNix.UI
{
    public partial class App
    {
    }
}
