// Plain stand-in, for this project, of the vehicle physics package's controller: it drives the
// body on its object straight along its forward from the throttle and brake inputs.
using System;
using UnityEngine;

namespace EVP
{
    public class VehicleController : MonoBehaviour
    {
        const float Acceleration = 4f;
        const float TopSpeed = 12f;

        public float maxBrakeForce = 10000f;
        public float brakeInput;
        public float throttleInput;
        public float tireFriction = 1f;
        public Transform centerOfMass;

        void FixedUpdate()
        {
            var body = GetComponent<Rigidbody>();
            if (body.isKinematic)
            {
                return;
            }
            float speed = Math.Min(body.velocity.magnitude + throttleInput * Acceleration * Time.deltaTime, TopSpeed);
            speed -= brakeInput * maxBrakeForce * tireFriction / body.mass * Time.deltaTime;
            body.velocity = transform.forward * Math.Max(speed, 0f);
        }
    }
}
