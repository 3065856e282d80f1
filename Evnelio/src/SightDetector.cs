/*
 * A projectile that adds only a stored reference to the enemy passed as its shooter.
 */
namespace Evnelio
{
    class SightDetector : Projectile
    {
        Enemy m_shooter;

        public SightDetector(Enemy _shooter)
        {
            m_shooter = _shooter;
        }
    }
}
