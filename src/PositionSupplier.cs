/*
 * Walks a route back and forth, giving one point per call, and reports a route with more than one
 * point as mobile.
 */
using RadioDataServer.DataModel;
using System.Collections.Generic;

namespace RadioDataServer
{
    public interface IPositionSupplier
    {
        Point GetPosition();

        bool IsMobile();
    }

    public class PositionSupplier : IPositionSupplier
    {
        /// <summary>
        /// Kept as given; it must hold at least one point, or indexing fails.
        /// </summary>
        private readonly List<Point> _route;
        private int _position;
        private bool _isForwardDirection = true;

        public PositionSupplier(List<Point> points)
        {
            _route = points;
        }

        public bool IsMobile()
        {
            return _route.Count > 1;
        }

        /// <summary>
        /// Returns the current point, then steps on; at each end the direction flips without
        /// moving, so end points repeat. Three points give p0, p1, p2, p2, p1, p0, p0, p1. A
        /// one-point route always yields that point.
        /// </summary>
        public Point GetPosition()
        {
            var currentPoint = _route[_position];
            if (_isForwardDirection)
            {
                if (_position == (_route.Count - 1))
                {
                    _isForwardDirection = false;
                    return currentPoint;
                }

                _position++;
                return currentPoint;
            }

            if (_position == 0)
            {
                _isForwardDirection = true;
                return currentPoint;
            }

            _position--;
            return currentPoint;
        }
    }
}
