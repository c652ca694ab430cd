/*
 * Declares an empty class in this namespace, with no members.
 */
namespace DentedPixel
{

public class LeanDummy {

}

}
