/*
 * Immutable pairing of a game entity with a squared-distance value.
 */
using UnityEngine;

public struct TargetInfo {
		public readonly GameEntity entity;
		public readonly float sqDistance;
		public TargetInfo(GameEntity e, float sqDistance) {
				entity = e;
				this.sqDistance = sqDistance;
		}
		
		public bool IsNull {
				get {
						// Unity's overloaded equality also treats a destroyed entity as null.
						if(entity == null)
								return true;
			
						return false;
				}
		}

}
