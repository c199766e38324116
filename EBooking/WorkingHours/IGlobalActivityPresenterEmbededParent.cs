/*
 * Lets an embedded global activity presenter ask its parent to move it to another side.
 */
namespace EBooking.WorkingHours
{
    public interface IGlobalActivityPresenterEmbededParent
    {
        void MoveMeToAnotherSide(GlobalActivityPresenterEmbeded globalAct);
    }
}
