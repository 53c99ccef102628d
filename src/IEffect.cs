/*
 * Cursor effect contract: Update advances state from the mouse each frame, and Render draws it.
 */
using System.Windows.Media;

namespace AlbeRix;

public interface IEffect
{
    string Name { get; }
    void Init();
    void Reset();
    void Update(double mouseX, double mouseY, double dt, UserConfig config, double speed);
    void Render(DrawingContext dc, UserConfig config);
}
