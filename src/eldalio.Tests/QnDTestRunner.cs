using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using eldalio.Operations;
using NUnit.Framework.Internal;
using UnityEngine;

namespace eldalio.Tests {
	[AttributeUsage(AttributeTargets.Class)]
	public class QnDTestFixtureAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class QnDSetupAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class QnDTearDownAttribute : Attribute {
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class QnDTestAttribute : Attribute {
	}

	/// <summary>
	/// Runs the QnD fixtures one step a frame: for each test a fresh fixture, its setup, the test, its teardown.
	/// </summary>
	public static class QnDTestRunner {
		public static IQnDTestOp LastRun { get; private set; }

		public static IQnDTestOp RunTests(params Type[] testClasses) {
			QnDTestOp op = new QnDTestOp(testClasses);
			LastRun = op;
			GameObject go = new GameObject("QnDTestRunner");
			go.AddComponent<QnDTestRunnerBehaviour>().Op = op;
			return op;
		}

		private class QnDTestOp : SimpleOperation<IQnDTestOp>, IQnDTestOp {
			public QnDTestOp(Type[] testClasses) {
				curOp = RunAll(testClasses);
			}

			public int TestsPerformed { get { return TestsPassed + TestsFailed; } }

			public int TestsPassed { get; private set; }

			public int TestsFailed { get; private set; }

			private IEnumerator RunAll(Type[] testClasses) {
				foreach (Type fixture in testClasses) {
					MethodInfo[] methods = fixture.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
						.OrderBy(m => m.MetadataToken).ToArray();
					MethodInfo[] setups = methods.Where(m => m.IsDefined(typeof(QnDSetupAttribute), true)).ToArray();
					MethodInfo[] tearDowns = methods.Where(m => m.IsDefined(typeof(QnDTearDownAttribute), true)).ToArray();
					foreach (MethodInfo test in methods.Where(m => m.IsDefined(typeof(QnDTestAttribute), true))) {
						IEnumerator run = RunOne(fixture, test, setups, tearDowns);
						while (run.MoveNext()) {
							yield return false;
						}
					}
				}
				Console.WriteLine(TestsPassed + " passed, " + TestsFailed + " failed");
			}

			private IEnumerator RunOne(Type fixture, MethodInfo test, MethodInfo[] setups, MethodInfo[] tearDowns) {
				string name = fixture.FullName + "." + test.Name;
				Exception failure = null;
				using (new TestExecutionContext.IsolatedContext()) {
					object instance = null;
					IEnumerator steps = null;
					try {
						instance = Activator.CreateInstance(fixture);
						foreach (MethodInfo setup in setups) {
							Invoke(setup, instance);
						}
						steps = Invoke(test, instance) as IEnumerator;
					} catch (Exception ex) {
						failure = ex;
					}

					while (failure == null && steps != null) {
						bool more;
						try {
							more = steps.MoveNext();
						} catch (Exception ex) {
							failure = ex;
							break;
						}
						if (!more) {
							break;
						}
						yield return false;
					}

					if (instance != null) {
						foreach (MethodInfo tearDown in tearDowns) {
							try {
								Invoke(tearDown, instance);
							} catch (Exception ex) {
								if (failure == null) {
									failure = ex;
								}
							}
						}
					}
				}

				if (failure == null) {
					TestsPassed++;
				} else {
					TestsFailed++;
					Console.WriteLine("FAILED " + name + ": " + failure.Message);
				}
			}

			private static object Invoke(MethodInfo method, object instance) {
				try {
					return method.Invoke(instance, null);
				} catch (TargetInvocationException ex) {
					throw ex.InnerException;
				}
			}
		}

		private class QnDTestRunnerBehaviour : MonoBehaviour {
			public IQnDTestOp Op;

			void Update() {
				if (Op != null && !Op.MoveNext()) {
					Op = null;
					Destroy(gameObject);
				}
			}
		}
	}
}
