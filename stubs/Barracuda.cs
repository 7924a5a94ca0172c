// Stand-in for Barracuda's model asset (Unity.Barracuda): it holds the bytes of a model file;
// nothing runs it.
namespace Unity.Barracuda
{
    public class NNModel : UnityEngine.Object
    {
        public byte[] modelData;
    }
}
