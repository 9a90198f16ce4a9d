using Range;
using Xunit;
using Zenlanix.SDK.GC2;
using Zenlanix.Tools;

namespace Zenlanix.Tests
{
    public class GC2ParserTests
    {
        public GC2ParserTests() => RangeScene.Load();

        [Fact]
        public void FullMessageGivesLaunchSpinAndClub()
        {
            bool ok = GC2Parser.GetShotData("SN=1234,ID=7,SP=150.5,EL=12.25,AZ=-1.5,BS=3000,SS=-250,CS=105,HP=2.5,FC=1", out var ball, out var spin, out var club);

            Assert.True(ok);
            Assert.Equal(150.5f, ball.Data.BallSpeedMPH);
            Assert.Equal(12.25f, ball.Data.LaunchAngleDeg);
            Assert.Equal(-1.5f, ball.Data.AzimuthDeg);
            Assert.Equal(7u, ball.Data.ShotNumber);
            Assert.Equal(3000f, spin.Data.BackSpinRPM);
            Assert.Equal(-250f, spin.Data.SideSpinRPM);
            Assert.Equal(105f, club.Data.ClubSpeedMPH);
            Assert.Equal(2.5f, club.Data.HorizontalPathDeg);
            // Fields the message leaves out stand at the "not measured" value.
            Assert.Equal(CoreServiceLocator.Instance.SDKDataSource.MaxFloat, club.Data.LoftDeg);
        }

        [Fact]
        public void MessageWithoutSerialFailsAndWithoutClubHasNoClub()
        {
            bool ok = GC2Parser.GetShotData("ID=8,SP=120,EL=15,AZ=0", out var ball, out var spin, out var club);

            Assert.False(ok);
            Assert.Equal(120f, ball.Data.BallSpeedMPH);
            Assert.Null(spin);
            Assert.Null(club);
        }
    }
}
