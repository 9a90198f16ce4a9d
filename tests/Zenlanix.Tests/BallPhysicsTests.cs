/*
 * Checks the scene's physics ball by driving its Rigidbody and BallPhysicsController directly.
 * Each test loads the range scene and runs one frame so the components start. Time then advances
 * in fixed Physics.Simulate steps of 0.02 s. Land prepares a shot that reaches the ground within
 * one step, and the assertions compare velocities with drag, bounce and backspin figures worked
 * out by hand. The last test calls PhysicsBehaviourUnity's rolling step itself with hand-built
 * collisions.
 */
using Range;
using UnityEngine;
using Xunit;

namespace Zenlanix.Tests
{
    /// <summary>Job 11: the scene's physics ball, its BallPhysicsController and PhysicsBehaviourUnity.</summary>
    public class BallPhysicsTests
    {
        /// <summary>
        /// Fixed time step for every Simulate call. With drag 0.3 each step keeps 1 - 0.3 * 0.02 =
        /// 0.994 of the speed, the factor used in the expectations.
        /// </summary>
        private const float Step = 0.02f;
        private readonly Rigidbody _ball;
        private readonly BallPhysicsController _controller;
        /// <summary>
        /// BallStart raised by half the ball size and moved 100 m along z. FirstContact asserts
        /// that the ball rests at this height after touching the ground.
        /// </summary>
        private readonly Vector3 _ground = RangeScene.BallStart + new Vector3(0f, GameConstants.BallSize / 2f, 100f);

        public BallPhysicsTests()
        {
            var scene = RangeScene.Load();
            EngineLoop.RunFrame();
            _ball = scene.PhysicsBall;
            _controller = _ball.GetComponent<BallPhysicsController>();
        }

        /// <summary>A new shot with this backspin; the ball comes down at (0, -5, 10) m/s just above the ground.</summary>
        private void Land(float backSpin)
        {
            // Drag is set to 1.2 before SetupNewShot, and the first test expects it to be 0.3
            // afterwards, the drag all expected velocities use.
            _ball.drag = 1.2f;
            _controller.SetupNewShot(backSpin);
            _ball.isKinematic = false;
            // The ball is 5 cm up and falling at 5 m/s, so it covers 0.1 m in one step and reaches
            // the ground during the first Simulate.
            _ball.position = _ground + Vector3.up * 0.05f;
            _ball.velocity = new Vector3(0f, -5f, 10f);
        }

        [Fact]
        public void FirstContactAddsTheBackspinKickAlongBackwardsDirection()
        {
            Land(4000f);
            Assert.Equal(0.3f, _ball.drag);
            // The kick is applied along this direction, hence the minus sign before the backspin
            // term in the z expectation.
            Assert.Equal(new Vector3(0f, 0f, -1f), _controller.BackwardsDirection);

            // Worked: 10 * 0.994 = 9.94, less the kick 4000 * 0.00049 = 1.96, gives 7.98 m/s along
            // z.
            Physics.Simulate(Step);

            // Drag 0.3 over one step, the velocity into the ground removed, then 4000 rpm * 0.00049 backwards.
            Assert.Equal(10f * (1f - 0.3f * Step) - 4000f * 0.00049f, _ball.velocity.z, 3);
            Assert.Equal(0f, _ball.velocity.y, 3);
            // The ball is held at ground height, not left below it.
            Assert.Equal(_ground.y, _ball.position.y, 4);
        }

        [Fact]
        public void TriggerTouchedFirstMakesTheGroundContactNoLongerTheFirstBounce()
        {
            // A trigger centred 0.5 m above the ground. The ball starts 0.3 m up, so it touches
            // the trigger before the ground.
            var trigger = new GameObject("Trigger").AddComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.transform.position = _ground + Vector3.up * 0.5f;
            Land(4000f);
            _ball.position = _ground + Vector3.up * 0.3f;

            Physics.Simulate(Step);
            // The first step shows drag only: 9.94 m/s, with no kick.
            Assert.Equal(10f * (1f - 0.3f * Step), _ball.velocity.z, 3);
            // Five more steps bring the ball down. With no kick applied, z stays at drag alone: 10
            // * 0.994^6 ≈ 9.645.
            for (int i = 0; i < 5; i++) Physics.Simulate(Step);

            // The backspin left from the previous contact (none on a first shot) is all that is applied.
            Assert.Equal(0f, _ball.velocity.y, 3);
            Assert.Equal(10f * (float)System.Math.Pow(1f - 0.3f * Step, 6), _ball.velocity.z, 3);
        }

        [Fact]
        public void LeavingTheGroundDampsOnlyTheFirstBounce()
        {
            // No backspin, so the first contact adds no kick and only the bounce damping is left
            // to observe.
            Land(0f);
            Physics.Simulate(Step);
            // An upward velocity makes the next step leave the ground. That first bounce scales z
            // by 0.56, giving 0.56 * 9.94 ≈ 5.566.
            _ball.velocity = new Vector3(0f, 3f, 10f);
            Physics.Simulate(Step);
            var first = _ball.velocity;
            Assert.Equal(0.56f * 10f * (1f - 0.3f * Step), first.z, 3);

            // The ball is sent down again and stepped until it is within 0.1 mm of the ground, so
            // a second take-off can follow.
            _ball.velocity = new Vector3(0f, -5f, 10f);
            while (_ball.position.y > _ground.y + 1e-4f) Physics.Simulate(Step);
            _ball.velocity = new Vector3(0f, 3f, 10f);
            Physics.Simulate(Step);
            // The second take-off is not damped: z is 9.94 from drag alone.
            Assert.Equal(10f * (1f - 0.3f * Step), _ball.velocity.z, 3);
        }

        [Fact]
        public void SlowBallIsStoppedOnFlatGroundButKeepsRollingOnASteepSlope()
        {
            // Each case gets a new PhysicsBehaviourUnity wired to the same controller, so the
            // slope case starts without anything the flat case left behind.
            var strategy = new PhysicsBehaviourUnity();
            strategy.SetBallPhysicsController(_controller);
            var ground = new GameObject("Ground").AddComponent<BoxCollider>().gameObject;
            // About 0.07 m/s along the ground, slow enough that on flat ground the rolling step
            // zeroes the velocity.
            var slow = new Vector3(0.05f, 0f, 0.05f);

            _ball.drag = 1.2f;
            _ball.velocity = slow;
            strategy.ExecuteOnGroundRolling(new CollisionFSX(_ground, Vector3.up, ground, slow), _ball);
            Assert.Equal(Vector3.zero, _ball.velocity);

            // A ground normal tilted 30 degrees about x.
            var slope = Quaternion.Euler(30f, 0f, 0f) * Vector3.up;
            strategy = new PhysicsBehaviourUnity();
            strategy.SetBallPhysicsController(_controller);
            _ball.drag = 1.2f;
            // The slow velocity with its part along the tilted normal removed, so the ball moves
            // along the slope.
            _ball.velocity = slow - slope * Vector3.Dot(slow, slope);
            strategy.ExecuteOnGroundRolling(new CollisionFSX(_ground, slope, ground, _ball.velocity), _ball);
            Assert.NotEqual(Vector3.zero, _ball.velocity);
            // On the slope the velocity is not zeroed and the 1.2 drag is left unchanged.
            Assert.Equal(1.2f, _ball.drag);
        }
    }
}
