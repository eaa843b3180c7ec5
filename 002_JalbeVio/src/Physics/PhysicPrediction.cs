using UnityEngine;
using System.Collections.Generic;

namespace JalbeVio.Physics
{
	/// <summary>
	/// Predicts trajectories under gravity only, stepped at Time.fixedDeltaTime, with no collisions
	/// or drag.
	/// </summary>
	public static class PhysicPrediction 
	{
		public delegate bool ConditionCheck(Vector3 position, Vector3 velocity, float timeElapsed);
		
		/// <summary>
		/// Treats the world plane y = 0 as the ground.
		/// </summary>
		public static bool YUnderZero(Vector3 position, Vector3 velocity, float timeElapsed)
		{
			if(position.y <= 0)
				return true;
			
			return false;
		}

		/// <summary>
		/// Predicts the physic for the next N frames, from 'position' with speed 'velocity'.
		/// Only returning simulation of gravity, without regarding collisions.
		/// </summary>
		/// <returns>The all the position of the object during the N next frame.</returns>
		/// <param name="position">Object position.</param>
		/// <param name="velocity">Initial velocity, changed toward gravity.</param>
		/// <param name="frameCount">Frame count.</param>
		public static Vector3[] PredictPhysic(Vector3 position, Vector3 velocity, int frameCount)
		{
			Vector3[] result = new Vector3[frameCount];
				
			Vector3 gravity = UnityEngine.Physics.gravity;

			Vector3 temp;
			Vector3 temp2;	// Temp Dir vector
			Vector3 temp3;	// Temp Acc vector
			
			float deltaTime = Time.fixedDeltaTime;
			float delta2 = deltaTime * deltaTime;	// Dt^2
			// Each step applies the constant-acceleration update p += v·dt + g·dt²/2, then v +=
			// g·dt. With dt 0.02 and g.y -9.81, gravity alone adds -0.001962 to y. Element i is
			// the position after i + 1 steps, so the start position is not included.
			for(int i = 0; i < frameCount; i++)
			{
				temp = gravity;									// Get Acceleration Of Gravity Vector
				temp2 = velocity * deltaTime;					// Dir scaled by delta time
				temp3 = temp * delta2;							// Acc scaled by dt = dt^2 * Acc
				temp3 *= 0.5f;									// dt^2 * Acc / 2
				temp2 = temp2 + temp3;							// V * dt + dt^2 * Acc / 2
				
				position = position + temp2;	
				velocity = velocity + temp * deltaTime;
			
				result[i] = position;
			}
				
			return result;
		}
		
		/// <summary>
		/// Predicts the physic with condition to check to stop simulation.
		/// </summary>
		/// <returns>The all the position of the object during the N next frame.</returns>
		/// <param name="position">Object position.</param>
		/// <param name="velocity">Initial velocity, changed toward gravity.</param>
		/// <param name="conditionCheck">Condition check passed to the function.</param>
		public static Vector3[] PredictPhysic(Vector3 position, Vector3 velocity, ConditionCheck conditionCheck)
		{
			List<Vector3> result = new List<Vector3>();
			
			Vector3 gravity = UnityEngine.Physics.gravity;
			
			Vector3 temp;
			Vector3 temp2;	// Temp Dir vector
			Vector3 temp3;	// Temp Acc vector
			
			float deltaTime = Time.fixedDeltaTime;
			float delta2 = deltaTime * deltaTime;	// Dt^2
			// The condition is tested before each step, using the time elapsed so far. A start
			// that already satisfies it yields an empty array, and the position that first
			// satisfies it is included. In practice only the condition ends the loop, so
			// YUnderZero needs gravity with a negative y.
			for(int i = 0; !conditionCheck(position, velocity, i * Time.fixedDeltaTime) && i<int.MaxValue; i++)
			{
				temp = gravity;
				temp2 = velocity * deltaTime;
				temp3 = temp * delta2;
				temp3 *= 0.5f;
				temp2 = temp2 + temp3;
				
				position = position + temp2;
				result.Add(position);
				
				velocity = velocity + temp * Time.fixedDeltaTime;
			}
			
			return result.ToArray();
		}

		/// <summary>
		/// Predicts the physic for a given time from time elapsed. With position and velocity given.
		/// </summary>
		/// <returns>The all the position of the object during the N next frame.</returns>
		/// <param name="position">Object position.</param>
		/// <param name="velocity">Initial velocity, changed toward gravity.</param>
		/// <param name="timeInSeconds">Time to predict next position.</param>
		public static Vector3[] PredictPhysic(Vector3 position, Vector3 velocity, float timeInSeconds)
		{
			// The duration is rounded to whole fixed steps and one extra step is taken. One second
			// at dt 0.02 gives 51 positions, the last one at 1.02 s.
			int frameCount = Mathf.RoundToInt(timeInSeconds/Time.fixedDeltaTime);
			
			Vector3[] result = new Vector3[frameCount + 1];
			
			Vector3 gravity = UnityEngine.Physics.gravity;
			
			Vector3 temp;
			Vector3 temp2;	// Temp Dir vector
			Vector3 temp3;	// Temp Acc vector
			
			float deltaTime = Time.fixedDeltaTime;
			float delta2 = deltaTime * deltaTime;	// Dt^2
			for(int i = 0; i < frameCount + 1; i++)
			{
				temp = gravity;
				temp2 = velocity * deltaTime;
				temp3 = temp * delta2;
				temp3 *= 0.5f;
				temp2 = temp2 + temp3;
				
				position = position + temp2;	
				velocity = velocity + temp * deltaTime;
				
				result[i] = position;
			}
			
			return result;
		}

		/// <summary>
		/// Predicts the velocity needed to hit a target. The direction where to throw the object must be 
		/// normalized before usage.
		/// </summary>
		/// <returns>The velocity needed.</returns>
		/// <param name="originPos">Origin position.</param>
		/// <param name="direction">Direction where the object will be thrown.</param>
		/// <param name="targetPos">Target position.</param>
		/// <param name="ConditionCheck">Condition check.</param>
		/// <param name="tries">Number of tries before dropping result.</param>
		/// <param name="tolerance">Precision scale of result.</param>
		public static Vector3 PredictVelocityNeeded(Vector3 originPos, Vector3 direction, Vector3 targetPos, ConditionCheck ConditionCheck, int tries, float tolerance)
		{	
			float temp = 0f;
			return PredictVelocityNeeded(originPos, direction, targetPos, ConditionCheck, tries, tolerance, ref temp);
		}
		
		/// <summary>
		/// Predicts the velocity needed to hit a target. The direction where to throw the object must be 
		/// normalized before usage.
		/// </summary>
		/// <returns>The velocity needed.</returns>
		/// <param name="originPos">Origin position.</param>
		/// <param name="direction">Direction where the object will be thrown.</param>
		/// <param name="targetPos">Target position.</param>
		/// <param name="ConditionCheck">Condition check.</param>
		/// <param name="tries">Number of tries before dropping result.</param>
		/// <param name="tolerance">Precision scale of result.</param>
		/// <param name="time">Set to the time elapsed for the last simulation.</param>
		public static Vector3 PredictVelocityNeeded(Vector3 originPos, Vector3 direction, Vector3 targetPos, ConditionCheck ConditionCheck, int tries, float tolerance, ref float time)
		{
			Vector3 result = Vector3.zero;

			Vector3 v;
			Vector3 pos;
			Vector3 delta;
			
			float previousMagnitude;
			
			float a;	// x
			float b;	// y
			float m;	// temp
			float n;	// temp
			float p;	// temp
			
			int i = 0;
			
			// Bisection on the launch speed within [d/2, 3d], where d is the distance from origin
			// to target, starting from a random speed in that range. A target 10 units away gives
			// speeds from 5 to 30. The search assumes the landing point moves farther out as speed
			// grows.
			n = (targetPos - originPos).magnitude;
			m = n / 2f;
			b = n * 3f;

			a = Random.Range(m, b);
			
			n = a;
			
			v = direction * a;
			
			// time accumulates inside the simulation, so it is reset before each run. On return it
			// holds the time of the last run, which need not belong to the returned speed.
			time = 0f;
			pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck, ref time);
			delta = targetPos - pos;
			
			previousMagnitude = delta.magnitude;
			
			// Positive when the landing point is farther from the origin than the target, which
			// means the speed is too high.
			p = (pos - originPos).magnitude - (targetPos - originPos).magnitude;
			
			// Runs at most tries + 1 refinements and stops early once the miss is within
			// tolerance.
			while(i <= tries && delta.magnitude > tolerance)
			{
				if(p > 0)
				{
					b = a;
				}
				else
				{
					m = a;
				}
				
				a = m + (b - m)/2f;
				
				v = direction * a;
				
				time = 0f;
				pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck, ref time);
				delta = targetPos - pos;
		
				// n keeps the last speed that beat the attempt just before it, not the best
				// overall. If no attempt improves, the random first speed is returned.
				if(delta.magnitude < previousMagnitude)
				{
					n = a;
				}
				
				p = (pos - originPos).magnitude - (targetPos - originPos).magnitude;
				
				previousMagnitude = delta.magnitude;
				i++;
			}
			
			result = direction * n;
			
			return result;
		}


		/// <summary>
		/// Predicts the velocity needed to hit a target and gives the trajectory of the last simulation.
		/// The direction where to throw the object must be normalized before usage.
		/// </summary>
		/// <returns>The velocity needed.</returns>
		/// <param name="originPos">Origin position.</param>
		/// <param name="direction">Direction where the object will be thrown.</param>
		/// <param name="targetPos">Target position.</param>
		/// <param name="ConditionCheck">Condition check.</param>
		/// <param name="tries">Number of tries before dropping result.</param>
		/// <param name="tolerance">Precision scale of result.</param>
		/// <param name="trajectory">Out parameter, array of point returned by the simulation.</param>
		public static Vector3 PredictVelocityNeeded(Vector3 originPos, Vector3 direction, Vector3 targetPos, ConditionCheck ConditionCheck, int tries, float tolerance, out Vector3[] trajectory)
		{
			Vector3 result = Vector3.zero;
			
			Vector3 v;
			Vector3 pos;
			Vector3 delta;
			
			float previousMagnitude;
			
			float a;	// x
			float b;	// y
			float m;	// temp
			float n;	// temp
			float p;	// temp
			
			int i = 0;
			
			n = (targetPos - originPos).magnitude;
			m = n / 2f;
			b = n * 3f;
			
			a = Random.Range(m, b);
			
			n = a;
			
			v = direction * a;

			pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck, out trajectory);
			delta = targetPos - pos;
			
			previousMagnitude = delta.magnitude;
			
			p = (pos - originPos).magnitude - (targetPos - originPos).magnitude;
			
			while(i <= tries && delta.magnitude > tolerance)
			{
				if(p > 0)
				{
					b = a;
				}
				else
				{
					m = a;
				}
				
				a = m + (b - m)/2f;
				
				v = direction * a;

				// trajectory ends up holding the last simulation, which need not match the
				// returned speed.
				pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck, out trajectory);
				delta = targetPos - pos;
				
				if(delta.magnitude < previousMagnitude)
				{
					n = a;
				}
				
				p = (pos - originPos).magnitude - (targetPos - originPos).magnitude;
				
				previousMagnitude = delta.magnitude;
				i++;
			}
			
			result = direction * n;
			
			return result;
		}
		
		private static Vector3 PredictPhysicForVelocityPrediction(Vector3 position, Vector3 velocity, ConditionCheck ConditionCheck)
		{
			float tempTime = 0f;
			return PredictPhysicForVelocityPrediction(position, velocity, ConditionCheck, ref tempTime);
		}
		
		private static Vector3 PredictPhysicForVelocityPrediction(Vector3 position, Vector3 velocity, ConditionCheck ConditionCheck, ref float time)
		{	
			
			Vector3 gravity = UnityEngine.Physics.gravity;
			
			Vector3 temp;
			Vector3 temp2;	// Temp Dir vector
			Vector3 temp3;	// Temp Acc vector
			
			float deltaTime = Time.fixedDeltaTime;
			float delta2 = deltaTime * deltaTime;	// Dt^2
			int i = 0;
			// Returns the position where ConditionCheck first holds; time gains one dt for each
			// step taken.
			while(!ConditionCheck(position, velocity, i * Time.fixedDeltaTime) && i<int.MaxValue)
			{
				temp = gravity;
				temp2 = velocity * deltaTime;
				temp3 = temp * delta2;
				temp3 *= 0.5f;
				temp2 = temp2 + temp3;
				
				position = position + temp2;
				
				velocity = velocity + temp * Time.fixedDeltaTime;
				
				i++;
				time = time + deltaTime;
			}
			
			return position;
		}

		private static Vector3 PredictPhysicForVelocityPrediction(Vector3 position, Vector3 velocity, ConditionCheck ConditionCheck, out Vector3[] trajectory)
		{	
			List<Vector3> result = new List<Vector3>();
			
			Vector3 gravity = UnityEngine.Physics.gravity;
			
			Vector3 temp;
			Vector3 temp2;	// Temp Dir vector
			Vector3 temp3;	// Temp Acc vector
			
			float deltaTime = Time.fixedDeltaTime;
			float delta2 = deltaTime * deltaTime;	// Dt^2

			for(int i = 0; !ConditionCheck(position, velocity, i * Time.fixedDeltaTime) && i<int.MaxValue; i++)
			{
				temp = gravity;
				temp2 = velocity * deltaTime;
				temp3 = temp * delta2;
				temp3 *= 0.5f;
				temp2 = temp2 + temp3;
				
				position = position + temp2;
				result.Add(position);
				
				velocity = velocity + temp * Time.fixedDeltaTime;
			}
			
			trajectory = result.ToArray();
			
			return position;
		}
		
		/// <summary>
		/// Predicts the velocity and slope needed for the trial to end up to the target position.
		/// </summary>
		/// <returns>The velocity needed, with its adjusted slope.</returns>
		/// <param name="originPos">Origin position.</param>
		/// <param name="direction">Direction where the object will be thrown.</param>
		/// <param name="targetPos">Target position.</param>
		/// <param name="ConditionCheck">Condition check.</param>
		/// <param name="tries">Number of tries before dropping result.</param>
		/// <param name="tolerance">Precision scale of result.</param>
		public static Vector3 PredictVelocityAndSlopeNeeded(Vector3 originPos, Vector3 direction, Vector3 targetPos, ConditionCheck ConditionCheck, int tries, float tolerance)
		{
			Vector3 result = Vector3.zero;
			
			Vector3 v;
			Vector3 pos;
			Vector3 delta;
			Vector3 dir = direction;
			
			Vector3 sa;
			Vector3 sb;
			
			float previousMagnitude;
			
			float a;	// x
			float b;	// y
			float m;	// temp
			float n;	// temp
			float p;	// temp
			float q;
			
			int i = 0;
			
			// Same bisection as above with the names changed: n is the lower bound, m the upper
			// bound and b the kept speed.
			p = (targetPos - originPos).magnitude;
			n = p / 2f;
			m = p * 3f;
			
			a = Random.Range(n, m);
			
			b = a;
			
			v = dir * a;
			
			pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck);
			delta = targetPos - pos;
			
			previousMagnitude = delta.magnitude;
			
			sa = pos - originPos;
			sb = targetPos - originPos;
			
			q = sa.magnitude - sb.magnitude;
			
			while(i<=tries && delta.magnitude > tolerance)
			{	
				// A vertical miss beyond 0.3 tilts dir by a tenth of that miss, so a target 2
				// units higher raises dir.y by 0.2. dir is not renormalised, so the returned
				// vector's length is b times the length of dir.
				if(delta.y > 0.3f || delta.y < -0.3f)
				{
					dir.y += delta.y * 0.1f;
				}
				if(q > 0)
				{
					m = a;
				}
				else
				{
					n = a;
				}
				
				a = n + (m - n)/2f;
				
				v = dir * a;
				
				pos = PredictPhysicForVelocityPrediction(originPos, v, ConditionCheck);
				delta = targetPos - pos;
				
				if(delta.magnitude < previousMagnitude)
				{
					b = a;
				}

				sa = pos - originPos;
				sb = targetPos - originPos;
				
				q = sa.magnitude - sb.magnitude;
				previousMagnitude = delta.magnitude;
				i++;
			}
			
			result = dir * b;
			
			return result;
		}
	
		
		/// <summary>
		/// Compute the friction coef and reflection coef, given same summed speed.
		/// </summary>
		/// <param name="inVelocity">In velocity.</param>
		/// <param name="outVelocity">Out velocity.</param>
		/// <param name="surfaceNormal">Surface normal.</param>
		/// <param name="frictionCoef">Result friction coef.</param>
		/// <param name="reflectionCoef">Result reflection coef.</param>
		public static void ComputeFrictionAndReflectionCoef(Vector3 inVelocity, Vector3 outVelocity, Vector3 surfaceNormal, 
		                                             out float frictionCoef, out float reflectionCoef)
		{
			// surfaceNormal must be unit length for these projections to be the normal components.
			// The incoming velocity needs non-zero tangential and normal parts, or one of the
			// ratios divides by zero.
			Vector3 proj1 = Vector3.Dot(inVelocity, surfaceNormal) * surfaceNormal;
			Vector3 vDefl1 = inVelocity - proj1;
			
			Vector3 proj2 = Vector3.Dot(outVelocity, surfaceNormal) * surfaceNormal;
			Vector3 vDefl2 = outVelocity - proj2;
			
			frictionCoef = vDefl2.magnitude/vDefl1.magnitude;
			reflectionCoef = proj2.magnitude/proj1.magnitude;
		}
		
		/// <summary>
		/// Predicts the bounce velocity, given same summed speed;
		/// </summary>
		/// <returns>The bounce velocity.</returns>
		/// <param name="inVelocity">In velocity.</param>
		/// <param name="surfaceNormal">Surface normal.</param>
		/// <param name="frictionCoef">Friction coef.</param>
		/// <param name="reflectionCoef">Reflection coef.</param>
		public static Vector3 PredictBounceVelocity(Vector3 inVelocity, Vector3 surfaceNormal, float frictionCoef, float reflectionCoef)
		{
			// Keeps the tangential part scaled by frictionCoef and reverses the normal part scaled
			// by reflectionCoef. With the normal pointing up, (3,-4,0), friction 0.5 and
			// reflection 0.8 give (1.5,3.2,0).
			Vector3 proj = Vector3.Dot(inVelocity, surfaceNormal) * surfaceNormal;
			Vector3 vDefl = inVelocity - proj;
			
			return frictionCoef * vDefl - reflectionCoef * proj;
		}
	}
}
