// Stand-in for the Flurry Analytics plugin (Flurry.FlurryAgent): analytics calls are dropped.
namespace Flurry
{
    public static class FlurryAgent
    {
        public static void InitFlurry(string apiKey)
        {
        }
    }
}
