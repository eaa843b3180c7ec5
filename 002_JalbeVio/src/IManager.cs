/*
 * Manager lifecycle: setup, reset, teardown, and the three Unity update loops.
 */
namespace JalbeVio
{
    public interface IManager
	{
		void Initialize();
		
		void Clear();
		
		void Shutdown();
		
		void Update();
		
		void LateUpdate();
		
		void FixedUpdate();
	}
}
