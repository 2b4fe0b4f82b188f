/*
 * Integer input levels for left and right, plus output levels and clip flags for left, right and
 * sub, and Clear.
 */
namespace UIControl.Interfaces
{
    public interface IInAndOutLevels
    {
        int InLevel_L { get; set; }
        int InLevel_R { get; set; }
        int OutLevel_L { get; set; }
        int OutLevel_R { get; set; }
        int OutLevel_SUB { get; set; }
        bool Clip_L { get; set; }
        bool Clip_R { get; set; }
        bool Clip_SUB { get; set; }


        void Clear();
    }
}
