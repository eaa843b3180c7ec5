/*
 * Generic delegate shapes named by letters. The letters after Delegate (or after Second) give the
 * return type first, with V meaning void, then the parameter types. For example, DelegateCAB takes
 * an A and a B and returns a C.
 */
namespace JalbeVio.Event
{
    public delegate A DelegateAAA<A>(A Param1, A Param2);
    public delegate A DelegateAAB<A, B>(A Param1, B Param2);
    public delegate A DelegateAA<A>(A Param);
    public delegate C DelegateCAB<A, B, C>(A Param1, B Param2);
    public delegate A DelegateAB<A, B>(B Param);
    public delegate B DelegateSecondBAB<A, B>(A Param1, B Param2);
    
    public delegate A DelegateAV<A>();
    
    
    public delegate void DelegateVAA<A>(A Param1, A Param2);
    public delegate void DelegateVAB<A, B>(A Param1, B Param2);
    public delegate void DelegateVA<A>(A Param);
    public delegate void DelegateVV();
}
