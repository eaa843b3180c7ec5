/*
 * An idle team state whose Update skips the shared ball-catch and possession pass.
 */
namespace Metegol.Ai.Team
{
    class Waiting : TeamState
    {
        public Waiting()
        {

        }

        public override void Update()
        {

        }
    }
}
